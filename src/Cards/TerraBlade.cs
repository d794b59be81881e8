/*
 * Defines a rare card that strengthens the player's gun and adds a Terra Blade projectile to it.
 * SetupCard scales damage, fire rate, bullet size and speed, sets a green bullet color, and
 * appends a spawn entry for the projectile prefab to the gun's spawn list. The other overrides
 * supply the card's title, description, art, rarity, theme, stat lines and mod name. The card art
 * is built from an embedded PNG into a UI image object.
 */
using System;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.UI;
using UnboundLib.Cards;
using TerrariaCards.Projectiles;

namespace TerrariaCards.Cards
{
    public class TerraBlade : CustomCard
    {
        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats stats, CharacterStatModifiers characterStats, Block block)
        {
            // --- Terra Blade balance ---
            gun.damage *= 1.75f; // +75% damage
            // Scaling the cooldown by 0.74 raises shots per second by 1/0.74, about 1.35, which
            // matches the +35% stat line.
            gun.attackSpeed *= 0.74f; // 35% faster attack == multiply (cooldown) by 0.74 (i.e. shoot 35% faster)
            gun.projectileColor = new Color(0.1f, 1f, 0.35f); // Default projectile is teal green like Terra Blade beams
            gun.projectileSize *= 2f;
            gun.projectileSpeed *= 1.25f;

            // Add custom Terra Blade projectile to always fire after the player's own shot
            GameObject terraProjectile = TerraBladeProjectile.CreatePrefab();
            // A new array one slot longer is built and existing entries are copied first, so
            // spawns added by other cards are kept and this one goes last; a null list simply
            // becomes a one-entry array.
            var spawns = new ObjectsToSpawn() { AddToProjectile = terraProjectile };
            ObjectsToSpawn[] newSpawns = gun.objectsToSpawn == null
                ? new ObjectsToSpawn[1]
                : new ObjectsToSpawn[gun.objectsToSpawn.Length + 1];
            if (gun.objectsToSpawn != null)
                Array.Copy(gun.objectsToSpawn, newSpawns, gun.objectsToSpawn.Length);
            newSpawns[newSpawns.Length - 1] = spawns;
            gun.objectsToSpawn = newSpawns;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }

        public override void OnRemoveCard()
        {
        }

        protected override string GetTitle()
        {
            return "Terra Blade";
        }

        protected override string GetDescription()
        {
            return "Unleash the power of Terraria!";
        }

        protected override GameObject GetCardArt()
        {
            // The artwork is 'TerraBlade_CardArt.png' in the 'Assets' folder, embedded as a resource
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TerrariaCards.Assets.TerraBlade_CardArt.png"))
            {
                // A missing resource is logged and null is returned instead of art.
                if (stream == null)
                {
                    var logger = BepInEx.Logging.Logger.CreateLogSource("TerrariaCards");
                    logger.LogError("Terra Blade artwork resource not found!");
                    return null;
                }
                byte[] imgByteArray = new byte[stream.Length];
                stream.Read(imgByteArray, 0, imgByteArray.Length);

                // The 2x2 size is a starting value; LoadImage resizes the texture to the PNG's own
                // dimensions.
                Texture2D tex = new Texture2D(2, 2);
                tex.LoadImage(imgByteArray);

                // The sprite covers the whole texture with its pivot at the center.
                Sprite artwork = Sprite.Create(tex,
                    new Rect(0f, 0f, tex.width, tex.height),
                    new Vector2(0.5f, 0.5f)
                );

                GameObject artObj = new GameObject("Terra Blade Card Art", typeof(RectTransform), typeof(Image));
                Image img = artObj.GetComponent<Image>();
                img.sprite = artwork;
                img.preserveAspect = true;

                RectTransform rect = artObj.GetComponent<RectTransform>();
                // The image is laid out in a 1200 by 1200 box, and preserveAspect keeps the
                // artwork's own proportions inside it.
                rect.sizeDelta = new Vector2(1200f, 1200f);
                rect.localScale = Vector3.one;

                return artObj;
            }
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }

        protected override CardInfoStat[] GetStats()
        {
            // These lines only describe the card; the numbers match the multipliers set in
            // SetupCard rather than being read from them.
            return new CardInfoStat[] {
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Damage",
                    amount = "+75%",
                    simepleAmount = CardInfoStat.SimpleAmount.aLittleBitOf
                },
                new CardInfoStat()
                {
                    positive = true,
                    stat = "Attack Speed",
                    amount = "+35%",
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
