/*
 * Defines a card that cuts gun damage by 10% and gives the player's bullets a shared template
 * object carrying ChlorophyteHoming and ChlorophyteVisuals components. SetupCard scales damage.
 * OnAddCard builds the static template on first use and appends it to gun.objectsToSpawn once, so
 * extra copies of the card stack the damage cut but add no second entry. GetCardArt turns an
 * embedded PNG into a UI Image object for the card face, logging and returning null when the
 * resource is missing or cannot be decoded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;
using TerrariaCards.Projectiles;

namespace TerrariaCards.Cards
{
    public class ChlorophyteBullets : CustomCard
    {
        /// <summary>
        /// Shared by every card instance and every player, so the duplicate check in OnAddCard can
        /// compare entries by reference.
        /// </summary>
        private static GameObject homingPrefab;
        private static void EnsureHomingPrefab()
        {
            // Unity's overloaded equality makes a destroyed object compare equal to null, so a
            // template lost that way is rebuilt rather than reused.
            if (homingPrefab != null) return;
            homingPrefab = new GameObject("TerrariaCards_ChlorophyteHoming");
            homingPrefab.AddComponent<ChlorophyteHoming>();
            homingPrefab.AddComponent<ChlorophyteVisuals>();
            // Keeps the template alive across scene loads, so the reference stored in each gun's
            // spawn list stays valid.
            UnityEngine.Object.DontDestroyOnLoad(homingPrefab);
        }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers characterStats, Block block)
        {
            // The factor multiplies, so copies compound: a damage of 50 becomes 45, then 40.5 with
            // a second copy.
            gun.damage *= 0.9f;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            EnsureHomingPrefab();

            // The gun's array is copied into a list, so the field is replaced only once the entry
            // is decided; a null array starts an empty list.
            List<ObjectsToSpawn> list = gun.objectsToSpawn != null ? new List<ObjectsToSpawn>(gun.objectsToSpawn) : new List<ObjectsToSpawn>();
            foreach (var existing in list)
            {
                // Null entries are skipped. A reference match means an earlier copy already added
                // the template, and returning here leaves the gun's array untouched.
                if (existing != null && existing.AddToProjectile == homingPrefab)
                {
                    return;
                }
            }
            list.Add(new ObjectsToSpawn { AddToProjectile = homingPrefab });
            // Writes back a new array one entry longer than before.
            gun.objectsToSpawn = list.ToArray();
        }

        public override void OnRemoveCard()
        {
        }

        protected override string GetTitle()
        {
            return "Chlorophyte Bullets";
        }

        protected override string GetDescription()
        {
            return "Bullets seek out nearby enemies!";
        }

        protected override GameObject GetCardArt()
        {
            // The manifest resource name is the assembly's default namespace plus the folder path
            // joined with dots, so moving or renaming the PNG breaks this lookup.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TerrariaCards.Assets.ChlorophyteBullets_CardArt.png"))
            {
                if (stream == null)
                {
                    Debug.LogError("[TerrariaCards] Chlorophyte Bullets artwork not found!");
                    return null;
                }

                byte[] imageData;
                // Copying into a MemoryStream reads the whole resource, however many chunks the
                // stream returns.
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    imageData = ms.ToArray();
                }

                // The 2x2 size is only a starting size; LoadImage replaces the texture's size and
                // contents with the decoded PNG.
                Texture2D texture = new Texture2D(2, 2);
                if (!ImageConversion.LoadImage(texture, imageData))
                {
                    Debug.LogError("[TerrariaCards] Failed to load Chlorophyte Bullets artwork!");
                    return null;
                }

                // The sprite spans the full decoded texture, with its pivot at the centre.
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));

                GameObject artObject = new GameObject("Chlorophyte Bullets Card Art", typeof(RectTransform), typeof(UnityEngine.UI.Image));
                var image = artObject.GetComponent<UnityEngine.UI.Image>();
                image.sprite = sprite;
                image.preserveAspect = true;

                RectTransform rect = artObject.GetComponent<RectTransform>();
                // With preserveAspect set, non-square art is fitted inside this 1200x1200 box
                // rather than stretched.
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
            // Display text only. The real changes come from SetupCard and OnAddCard, so a new
            // multiplier must be edited in both places.
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "Bullets",
                    amount = "Homing"
                },
                new CardInfoStat
                {
                    positive = false,
                    stat = "Damage",
                    amount = "-10%"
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
