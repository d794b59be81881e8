/*
 * Defines a rare card that lowers attackSpeed to 40%, raises damage by 20%, shrinks projectiles by
 * 20% and multiplies max ammo by five. OnAddCard also keeps a MegasharkAmmoMarker on the GunAmmo
 * object, whose copies field counts the Megasharks held. OnRemoveCard decrements that count and
 * destroys the marker when it reaches zero. Add and remove must be paired per copy for the count
 * to stay right.
 */
using TerrariaCards.Patches;
using BepInEx;
using BepInEx.Logging;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnboundLib.Cards;

namespace TerrariaCards.Cards
{
    public class Megashark : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats stats, CharacterStatModifiers characterStats, Block block)
        {
            // 1 / 0.4 = 2.5 times the base rate, shown as +150% attack speed; two copies give
            // 0.16.
            gun.attackSpeed *= 0.4f;
            // Compounds: 50 becomes 60, then 72 with a second copy.
            gun.damage *= 1.2f;
            // Projectiles drop to 80% of base size, and to 64% after two copies.
            gun.projectileSize *= 0.8f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // With no GunAmmo, neither the ammo change nor the marker count happens, while
            // SetupCard's stat changes still apply.
            if (gunAmmo != null)
            {
				// Integer multiply: 3 becomes 15, the +400% shown, and 75 with a second copy.
				gunAmmo.maxAmmo *= 5;
                // One marker per ammo object, counting the copies held.
                var marker = gunAmmo.GetComponent<MegasharkAmmoMarker>();
                if (marker == null)
                {
                    marker = gunAmmo.gameObject.AddComponent<MegasharkAmmoMarker>();
                }
                // Counts up even when the marker already existed, so two copies leave copies at 2.
                marker.copies++;
            }
        }

        /// <summary>
        /// Only the marker is removed, once no copy is held; the ammo multiplier and stat changes stay.
        /// </summary>
        public override void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // A null GunAmmo skips removal, matching the add path, which never touched it.
            if (gunAmmo != null)
            {
                var marker = gunAmmo.GetComponent<MegasharkAmmoMarker>();
                // The decrement runs before the comparison. With copies at 2 it becomes 1 and the
                // marker stays; at 1 it becomes 0 and the marker is destroyed.
                if (marker != null && --marker.copies <= 0)
                {
                    // Unity delays Destroy until the end of the frame, so GetComponent can still
                    // find the marker within the same frame.
                    UnityEngine.Object.Destroy(marker);
                }
            }
        }

        protected override string GetTitle()
        {
            return "Megashark";
        }

        protected override string GetDescription()
        {
            return "The ocean's ultimate bullet machine!";
        }

        protected override GameObject GetCardArt()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TerrariaCards.Assets.Megashark_CardArt.png"))
            {
                if (stream == null)
                {
                    BepInEx.Logging.Logger.CreateLogSource("TerrariaCards").LogError("Megashark artwork resource not found!");
                    return null;
                }

                byte[] imageData = new byte[stream.Length];
                stream.Read(imageData, 0, imageData.Length);

                Texture2D texture = new Texture2D(2, 2);
                ImageConversion.LoadImage(texture, imageData);

                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

                GameObject artObject = new GameObject("Megashark Card Art", typeof(RectTransform), typeof(UnityEngine.UI.Image));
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
            // Display labels; keep them in line with the factors in SetupCard and the ammo
            // multiplier in OnAddCard.
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Attack Speed",
                    amount = "+150%",
                    simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Damage",
                    amount = "+20%",
                    simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Ammo",
                    amount = "+400%",
                    simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Projectile Size",
                    amount = "-20%",
                    simepleAmount = CardInfoStat.SimpleAmount.aLotLower
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DefensiveBlue;
        }

        public override string GetModName()
        {
            return "Terraria Cards";
        }
    }
}
