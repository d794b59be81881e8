/*
 * Defines a rare card that raises damage by 25%, cuts attackSpeed to 80% and sets a projectile
 * tint. OnAddCard makes sure the player carries one LastPrismController and the gun carries one
 * LastPrismMarker, adding each only if absent, so repeated copies only compound the stat changes.
 * GetCardArt loads the embedded PNG, logs its decoded size and wraps it in an aspect-preserving UI
 * Image.
 */
using UnityEngine;
using UnboundLib.Cards;
using TerrariaCards.Weapons;
using BepInEx;
using BepInEx.Logging;
using System.IO;
using System.Reflection;
using UnityEngine.UI;

namespace TerrariaCards.Cards
{
    public class LastPrism : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats stats, CharacterStatModifiers characterStats, Block block)
        {
            // Compounds: two copies give 1.5625 times the base damage.
            gun.damage *= 1.25f;
            // 1 / 0.8 = 1.25, the +25% attack speed shown in GetStats. The value falls further
            // with each copy, to 0.64 after two.
            gun.attackSpeed *= 0.8f;
            // Assigned, not multiplied, so every copy sets the same RGB tint, with channels in the
            // 0 to 1 range.
            gun.projectileColor = new Color(0.7f, 0.3f, 1.0f);
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The controller lives on the player's GameObject and the marker on the gun's, so any
            // lookup must use the matching object.
            var controller = player.GetComponent<LastPrismController>();
            if (controller == null)
            {
                controller = player.gameObject.AddComponent<LastPrismController>();
            }

            var mark = gun.GetComponent<LastPrismMarker>();
            if (mark == null)
            {
                // Added only once; later picks find the existing marker.
                mark = gun.gameObject.AddComponent<LastPrismMarker>();
            }
        }

        public override void OnRemoveCard()
        {
        }

        protected override string GetTitle()
        {
            return "Last Prism";
        }

        protected override string GetDescription()
        {
            return "Unleash the colours of destruction!";
        }

        protected override GameObject GetCardArt()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TerrariaCards.Assets.LastPrism_CardArt.png"))
            {
                if (stream == null)
                {
                    BepInEx.Logging.Logger.CreateLogSource("TerrariaCards").LogError("Last Prism artwork resource not found!");
                    return null;
                }

                // The buffer is sized from stream.Length and filled by one Read call.
                byte[] imageData = new byte[stream.Length];
                stream.Read(imageData, 0, imageData.Length);
                
                var texture = new Texture2D(2, 2);
                ImageConversion.LoadImage(texture, imageData);
                
                // Logs under a separate source, TerrariaCards.CardArt, giving the texture size
                // after LoadImage has replaced the 2x2 starting size.
                BepInEx.Logging.Logger.CreateLogSource("TerrariaCards.CardArt").LogInfo($"Last Prism artwork loaded successfully. Texture size: {texture.width}x{texture.height}");

                var sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                
                var artObject = new GameObject("Last Prism Card Art", typeof(RectTransform), typeof(UnityEngine.UI.Image));
                var image = artObject.GetComponent<UnityEngine.UI.Image>();
                image.sprite = sprite;
                image.preserveAspect = true;

                RectTransform rect = artObject.GetComponent<RectTransform>();
                rect.sizeDelta = new Vector2(1200, 1200);
                rect.localScale = Vector3.one;

                return artObject;
            }
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }

        protected override CardInfoStat[] GetStats()
        {
            // Both labels read +25%, matching the 1.25 damage factor and 1 / 0.8 for attack speed.
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Damage",
                    amount = "+25%",
                    simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Attack Speed",
                    amount = "+25%",
                    simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf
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
