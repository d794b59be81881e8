/*
 * Starts the plugin in a fresh scene and checks what it registers: the cursed-burn network
 * component, then the nine cards in order with their names, rarities, stat lines, one theme colour
 * and one description. It then checks each card's art. The art rect is fixed at 1200 × 1200, and
 * the sprite must have the same pixel size as the embedded PNG. PngSize reads that size straight
 * from the file header.
 */
using System.IO;
using System.Linq;
using TerrariaCards.Projectiles;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TerrariaCards.Tests
{
    public class LoadTests
    {
        [Fact]
        public void PluginStartRegistersTheNineCardsWithTheirArt()
        {
            Host.NewScene();

            Assert.NotNull(Host.PluginObject.GetComponent<CursedBurnNetwork>());
            Assert.Equal(
                new[] { "Terra Blade", "Minishark", "Megashark", "Last Prism", "Meteor Shot", "Crystal Bullets", "Cursed Bullets", "Chlorophyte Bullets", "Daedalus Stormbow" },
                CardRegistry.Cards.Select(card => card.cardName));
            Assert.Equal(
                new[] { CardInfo.Rarity.Rare, CardInfo.Rarity.Uncommon, CardInfo.Rarity.Rare, CardInfo.Rarity.Rare, CardInfo.Rarity.Common, CardInfo.Rarity.Uncommon, CardInfo.Rarity.Uncommon, CardInfo.Rarity.Uncommon, CardInfo.Rarity.Rare },
                CardRegistry.Cards.Select(card => card.rarity));
            Assert.Equal(
                new[]
                {
                    "Damage +75%; Attack Speed +35%",
                    "Attack Speed +100%; Damage -40%; Projectile Size -30%; Ammo +300%",
                    "Attack Speed +150%; Damage +20%; Ammo +400%; Projectile Size -20%",
                    "Damage +25%; Attack Speed +25%",
                    "Damage +10%; Bounce +1",
                    "Damage +15%; Crystal Shatter 3 fragments on hit",
                    "Damage +10%; Cursed Flames 3s Burn",
                    "Bullets Homing; Damage -10%",
                    "Skyfall 3 Arrows; Arrow Damage 35%; Attack Speed Slower"
                },
                CardRegistry.Cards.Select(card => string.Join("; ", card.cardStats.Select(stat => stat.stat + " " + stat.amount))));
            Assert.Equal(CardThemeColor.CardThemeColorType.DefensiveBlue, Host.Card("Megashark").colorTheme);
            Assert.Equal("Bullets ricochet off surfaces!", Host.Card("Meteor Shot").cardDescription);

            string[] artNames = { "TerraBlade", "Minishark", "Megashark", "LastPrism", "MeteorShot", "CrystalBullet", "CursedBullets", "ChlorophyteBullets", "DaedalusStormbow" };
            for (int i = 0; i < artNames.Length; i++)
            {
                CardInfo card = CardRegistry.Cards[i];
                Assert.Equal("Terraria Cards", card.GetComponent<CustomCard>().GetModName());
                Assert.Equal(new Vector2(1200f, 1200f), card.cardArt.GetComponent<RectTransform>().sizeDelta);
                Sprite sprite = card.cardArt.GetComponent<Image>().sprite;
                (int width, int height) = PngSize("TerrariaCards.Assets." + artNames[i] + "_CardArt.png");
                Assert.Equal(width, sprite.rect.width);
                Assert.Equal(height, sprite.rect.height);
            }
        }

        /// <summary>
        /// Returns width and height from a PNG's IHDR chunk, stored as big-endian 32-bit integers
        /// at byte offsets 16 and 20. A stream shorter than 24 bytes returns a shorter array, and
        /// indexing it throws.
        /// </summary>
        private static (int, int) PngSize(string resource)
        {
            using (Stream stream = typeof(Plugin).Assembly.GetManifestResourceStream(resource))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                byte[] header = reader.ReadBytes(24);
                return ((header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19],
                    (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23]);
            }
        }
    }
}
