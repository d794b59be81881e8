/*
 * Defines a common card that raises gun damage by 10% and adds one reflect to the gun's bullets.
 * Nothing else happens when the card is added or removed. The rest of the class supplies display
 * data and loads the card art from an embedded PNG.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using BepInEx.Logging;
using UnboundLib;
using UnboundLib.Cards;

namespace TerrariaCards.Cards
{
    public class MeteorShot : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers characterStats, Block block)
        {
            // Compounds: 30 becomes 33, then 36.3 with a second copy.
            gun.damage *= 1.10f;
            // Additive, unlike the damage factor: each copy adds one more reflect, so two copies
            // give two more than the base.
            gun.reflects++;
        }

        /// <summary>
        /// Nothing extra happens on pick; every effect comes from SetupCard's stat changes.
        /// </summary>
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        public override void OnRemoveCard()
        {
        }

        protected override string GetTitle()
        {
            return "Meteor Shot";
        }

        protected override string GetDescription()
        {
            return "Bullets ricochet off surfaces!";
        }

        protected override GameObject GetCardArt()
        {
            // The resource name is the default namespace plus the folder path joined with dots.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TerrariaCards.Assets.MeteorShot_CardArt.png"))
            {
                if (stream == null)
                {
                    BepInEx.Logging.Logger.CreateLogSource("TerrariaCards").LogError("Meteor Shot artwork resource not found!");
                    return null;
                }
                
                // Sized from stream.Length and filled by one Read call.
                byte[] imageData = new byte[stream.Length];
                stream.Read(imageData, 0, imageData.Length);
                
                // LoadImage replaces the 2x2 starting size with the PNG's own size.
                Texture2D texture = new Texture2D(2, 2);
                ImageConversion.LoadImage(texture, imageData);
                
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                
                GameObject artObject = new GameObject("Meteor Shot Card Art", typeof(RectTransform), typeof(UnityEngine.UI.Image));
                var image = artObject.GetComponent<UnityEngine.UI.Image>();
                image.sprite = sprite;
                image.preserveAspect = true;

                RectTransform rect = artObject.GetComponent<RectTransform>();
                // With preserveAspect, non-square art fits inside this square box without
                // stretching.
                rect.sizeDelta = new Vector2(1200, 1200);
                rect.localScale = Vector3.one;
                
                return artObject;
            }
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }

        protected override CardInfoStat[] GetStats()
        {
            // +10% and +1 mirror the 1.10 factor and the reflects increment in SetupCard.
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Damage",
                    amount = "+10%"
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Bounce",
                    amount = "+1"
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }

        public override string GetModName()
        {
            return "Terraria Cards";
        }
    }
}
