/*
 * Defines a rare card that adds two projectiles per shot, cuts each bullet's damage multiplier to
 * 35% and raises attackSpeed by 40%. OnAddCard puts a StormbowArrowRain component on the gun's
 * GameObject, reusing one that is already there, and calls Initialize with the gun on every add.
 * It then appends a shared StormbowImpactSparkles template to gun.objectsToSpawn once. The
 * template is created lazily, kept across scene loads and compared by reference, so extra copies
 * stack the stat changes but add no second template entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;
using BepInEx.Logging;
using TerrariaCards.Projectiles;

namespace TerrariaCards.Cards
{
    public class DaedalusStormbow : CustomCard
    {
        /// <summary>
        /// Static, so every gun with this card points at the same template instance.
        /// </summary>
        private static GameObject impactPrefab;

        private static void EnsureImpactPrefab()
        {
            if (impactPrefab != null) return;
            impactPrefab = new GameObject("TerrariaCards_StormbowImpactTemplate");
            impactPrefab.AddComponent<StormbowImpactSparkles>();
            UnityEngine.Object.DontDestroyOnLoad(impactPrefab);
        }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers characterStats, Block block)
        {
            // With a base of one projectile this gives three, the figure shown as 3 Arrows.
            gun.numberOfProjectiles += 2;
            // Compounds: 1.0 becomes 0.35, and 0.1225 with a second copy.
            gun.bulletDamageMultiplier *= 0.35f;
            // A larger attackSpeed value is shown on the card as Slower; two copies give 1.96
            // times the base.
            gun.attackSpeed *= 1.4f;

        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // The lookup is on the gun's own GameObject, where the component is added below, so a
            // second copy finds and reuses it.
            var stormbow = gun.GetComponent<StormbowArrowRain>();
            if (stormbow == null)
            {
                stormbow = gun.gameObject.AddComponent<StormbowArrowRain>();
            }
            // Runs on every add, including when the component already existed.
            stormbow.Initialize(gun);

            EnsureImpactPrefab();
            // A copy of the spawn entries, so the gun's array is replaced only when the template
            // is missing; a null array starts empty.
            var list = gun.objectsToSpawn != null ? new List<ObjectsToSpawn>(gun.objectsToSpawn) : new List<ObjectsToSpawn>();
            bool alreadyAdded = false;
            foreach (var existing in list)
            {
                if (existing != null && existing.AddToProjectile == impactPrefab)
                {
                    alreadyAdded = true;
                    break;
                }
            }
            if (!alreadyAdded)
            {
                // Added at most once per gun because of the reference check above.
                list.Add(new ObjectsToSpawn { AddToProjectile = impactPrefab });
                gun.objectsToSpawn = list.ToArray();
            }
        }

        public override void OnRemoveCard()
        {
        }

        protected override string GetTitle()
        {
            return "Daedalus Stormbow";
        }

        protected override string GetDescription()
        {
            return "Rain arrows down from the sky!";
        }

        protected override GameObject GetCardArt()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TerrariaCards.Assets.DaedalusStormbow_CardArt.png"))
            {
                if (stream == null)
                {
                    Debug.LogError("[TerrariaCards] Daedalus Stormbow artwork resource not found!");
                    return null;
                }

                byte[] imageData;
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    imageData = ms.ToArray();
                }

                Texture2D texture = new Texture2D(2, 2);
                if (!ImageConversion.LoadImage(texture, imageData))
                {
                    Debug.LogError("[TerrariaCards] Failed to load Daedalus Stormbow artwork!");
                    return null;
                }

                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

                GameObject artObject = new GameObject("Daedalus Stormbow Card Art", typeof(RectTransform), typeof(UnityEngine.UI.Image));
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

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }

        public override string GetModName()
        {
            return "Terraria Cards";
        }

        /// <summary>
        /// The labels 3 Arrows, 35% and Slower mirror the +2 projectiles, the 0.35 factor and the
        /// 1.4 factor in SetupCard.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Skyfall",
                    amount = "3 Arrows"
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Arrow Damage",
                    amount = "35%"
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Attack Speed",
                    amount = "Slower"
                }
            };
        }
    }
}
