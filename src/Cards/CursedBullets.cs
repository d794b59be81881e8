/*
 * Defines a card that raises gun damage by 10% and attaches a shared template carrying
 * CursedBulletHitEffect to the player's bullets. SetupCard scales damage. OnAddCard creates the
 * static template on first use, keeps it across scene loads and appends it to gun.objectsToSpawn
 * only when no entry already references it. GetCardArt decodes an embedded PNG into a centred UI
 * Image sized 1200x1200.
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
    public class CursedBullets : CustomCard
    {
        /// <summary>
        /// Static and shared by every player, so one reference identifies this card's entry in any
        /// gun's spawn list.
        /// </summary>
        private static GameObject cursedHitPrefab;
        private static void EnsureCursedHitPrefab()
        {
            // Unity treats a destroyed template as null, so this check rebuilds it in that case
            // too.
            if (cursedHitPrefab != null) return;
            cursedHitPrefab = new GameObject("TerrariaCards_CursedBulletHit");
            cursedHitPrefab.AddComponent<CursedBulletHitEffect>();
            // Keeps the template across scene loads.
            UnityEngine.Object.DontDestroyOnLoad(cursedHitPrefab);
        }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers characterStats, Block block)
        {
            // Compounds: 30 becomes 33, then 36.3 with a second copy.
            gun.damage *= 1.10f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureCursedHitPrefab();

            // Works on a copy of the gun's array; a null array becomes an empty list.
            var list = gun.objectsToSpawn != null ? new List<ObjectsToSpawn>(gun.objectsToSpawn) : new List<ObjectsToSpawn>();
            // Set when any non-null entry already points at the template; the array is then left
            // as it is, so copies never add a second entry.
            bool alreadyAdded = false;
            foreach (var existing in list)
            {
                if (existing != null && existing.AddToProjectile == cursedHitPrefab)
                {
                    alreadyAdded = true;
                    break;
                }
            }

            if (!alreadyAdded)
            {
                list.Add(new ObjectsToSpawn { AddToProjectile = cursedHitPrefab });
                // The new array replaces the old one only on this path.
                gun.objectsToSpawn = list.ToArray();
            }
        }

        public override void OnRemoveCard()
        {
        }

        protected override string GetTitle()
        {
            return "Cursed Bullets";
        }

        protected override string GetDescription()
        {
            return "Bullets ignite enemies with Cursed Flames!";
        }

        protected override GameObject GetCardArt()
        {
            // The resource name is the default namespace plus the folder path with dots, and it
            // must match the embedded PNG exactly.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TerrariaCards.Assets.CursedBullets_CardArt.png"))
            {
                if (stream == null)
                {
                    Debug.LogError("[TerrariaCards] Cursed Bullets artwork resource not found!");
                    return null;
                }

                // Sized from stream.Length and filled by one Read call.
                byte[] imageData = new byte[stream.Length];
                stream.Read(imageData, 0, imageData.Length);

                Texture2D texture = new Texture2D(2, 2);
                // LoadImage replaces the 2x2 starting size with the decoded PNG's size.
                ImageConversion.LoadImage(texture, imageData);

                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

                GameObject artObject = new GameObject("Cursed Bullets Card Art", typeof(RectTransform), typeof(UnityEngine.UI.Image));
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
            // Labels only. The +10% matches the 1.10 factor in SetupCard.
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
                    stat = "Cursed Flames",
                    amount = "3s Burn"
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
