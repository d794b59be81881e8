/*
 * Defines a card that raises gun damage by 15% and attaches a shared template carrying
 * CrystalBulletHitEffect to the player's bullets. SetupCard does the damage scaling. OnAddCard
 * builds the static template on first use and adds it to gun.objectsToSpawn only if no entry
 * already points at it. GetCardArt loads an embedded PNG into a centred, aspect-preserving UI
 * Image.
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
    public class CrystalBullets : CustomCard
    {
        /// <summary>
        /// One template per process, shared by all players, so reference equality finds an entry
        /// added by any earlier copy.
        /// </summary>
        private static GameObject crystalHitPrefab;
        private static void EnsureCrystalHitPrefab()
        {
            // A template destroyed by Unity compares equal to null and is built again here.
            if (crystalHitPrefab != null) return;
            crystalHitPrefab = new GameObject("TerrariaCards_CrystalBulletHit");
            crystalHitPrefab.AddComponent<CrystalBulletHitEffect>();
            // Survives scene loads, so guns keep a live reference to it.
            UnityEngine.Object.DontDestroyOnLoad(crystalHitPrefab);
        }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers characterStats, Block block)
        {
            // Compounds per copy: 40 becomes 46, then 52.9 with two copies.
            gun.damage *= 1.15f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureCrystalHitPrefab();

            // A copy of the existing spawn entries, or an empty list when the gun has none yet.
            var list = gun.objectsToSpawn != null ? new List<ObjectsToSpawn>(gun.objectsToSpawn) : new List<ObjectsToSpawn>();
            // The loop stops at the first matching entry, and the array is replaced only when
            // nothing matched, so a second copy of the card leaves one entry.
            bool alreadyAdded = false;
            foreach (var existing in list)
            {
                if (existing != null && existing.AddToProjectile == crystalHitPrefab)
                {
                    alreadyAdded = true;
                    break;
                }
            }

            if (!alreadyAdded)
            {
                list.Add(new ObjectsToSpawn { AddToProjectile = crystalHitPrefab });
                // Reassigning is needed because the list is separate from the gun's array.
                gun.objectsToSpawn = list.ToArray();
            }
        }

        public override void OnRemoveCard()
        {
        }

        protected override string GetTitle()
        {
            return "Crystal Bullets";
        }

        protected override string GetDescription()
        {
            return "Bullets shatter into crystal fragments!";
        }

        protected override GameObject GetCardArt()
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TerrariaCards.Assets.CrystalBullet_CardArt.png"))
            {
                if (stream == null)
                {
                    // Logs through a new BepInEx log source named TerrariaCards, and the card gets
                    // no art.
                    BepInEx.Logging.Logger.CreateLogSource("TerrariaCards").LogError("Crystal Bullet artwork resource not found!");
                    return null;
                }

                // The buffer is sized from stream.Length and filled by a single Read call.
                byte[] imageData = new byte[stream.Length];
                stream.Read(imageData, 0, imageData.Length);

                Texture2D texture = new Texture2D(2, 2);
                // LoadImage resizes the 2x2 starting texture to the PNG's own dimensions before
                // the sprite is cut from it.
                ImageConversion.LoadImage(texture, imageData);

                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

                GameObject artObject = new GameObject("Crystal Bullet Card Art", typeof(RectTransform), typeof(UnityEngine.UI.Image));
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
            // Display labels only. The +15% matches the 1.15 factor in SetupCard.
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Damage",
                    amount = "+15%"
                },
                new CardInfoStat
                {
                    positive = true,
                    stat = "Crystal Shatter",
                    amount = "3 fragments on hit"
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
