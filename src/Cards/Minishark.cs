/*
 * Defines an uncommon card that halves attackSpeed, cuts damage to 60% and projectile size to 70%,
 * and multiplies max ammo by four when picked. SetupCard holds the stat factors, while OnAddCard
 * changes the player's GunAmmo directly and skips that step when no GunAmmo is passed. GetCardArt
 * turns an embedded PNG into an aspect-preserving UI Image.
 */
using UnityEngine;
using BepInEx;
using BepInEx.Logging;
using System.IO;
using System.Reflection;
using UnityEngine.UI;
using UnboundLib;
using UnboundLib.Cards;

namespace TerrariaCards.Cards
{
    public class Minishark : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats stats, CharacterStatModifiers characterStats, Block block)
        {
            // Two copies compound to 0.25, four times the base rate.
            gun.attackSpeed *= 0.5f; // 2x attack speed
            // Compounds: 50 becomes 30, then 18 with a second copy.
            gun.damage *= 0.6f; // -40% damage
            // Two copies leave projectiles at 49% of base size.
            gun.projectileSize *= 0.7f; // -30% projectile size
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Without a GunAmmo the ammo step is skipped, while SetupCard's changes still apply.
            if (gunAmmo != null)
            {
                // Integer multiply: 3 becomes 12, then 48 with a second copy.
                gunAmmo.maxAmmo *= 4; // +300% ammo
            }
        }

        /// <summary>
        /// Nothing is reversed here, so the ammo multiplier from OnAddCard stays on the GunAmmo.
        /// </summary>
        public override void OnRemoveCard()
        {
        }

        protected override string GetTitle()
        {
            return "Minishark";
        }

        protected override string GetDescription()
        {
            return "Half shark, half gun, all firepower!";
        }

        protected override GameObject GetCardArt()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TerrariaCards.Assets.Minishark_CardArt.png"))
            {
                if (stream == null)
                {
                    // Logs through Unity's Debug.LogError with a bracketed prefix, and the card
                    // gets no art.
                    Debug.LogError("[TerrariaCards] Minishark artwork not found!");
                    return null;
                }

                // The buffer is sized from stream.Length and filled by one Read call.
                byte[] imageData = new byte[stream.Length];
                stream.Read(imageData, 0, imageData.Length);

                Texture2D texture = new Texture2D(2, 2);
                ImageConversion.LoadImage(texture, imageData);

                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

                GameObject artObject = new GameObject("Minishark Card Art", typeof(RectTransform), typeof(UnityEngine.UI.Image));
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
            return CardInfo.Rarity.Uncommon;
        }

        protected override CardInfoStat[] GetStats()
        {
            // The labels mirror SetupCard and OnAddCard: 0.5 shows as +100%, 0.6 as -40%, 0.7 as
            // -30%, and the ammo multiplied by four as +300%.
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Attack Speed",
                    amount = "+100%",
                    simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Damage",
                    amount = "-40%",
                    simepleAmount = CardInfoStat.SimpleAmount.aLotLower
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Projectile Size",
                    amount = "-30%",
                    simepleAmount = CardInfoStat.SimpleAmount.aLotLower
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Ammo",
                    amount = "+300%",
                    simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
        }

        public override string GetModName()
        {
            return "Terraria Cards";
        }
    }
}
