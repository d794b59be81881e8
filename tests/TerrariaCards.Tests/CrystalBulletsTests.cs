/*
 * Checks the Crystal Bullets card. A bullet that strikes a wall releases shards back along the hit
 * normal. A shard deals a share of the bullet's damage to an enemy it reaches, unless cover blocks
 * it or the gun belongs to another client. Impacts that come close together make one burst, and
 * the shard visuals remove themselves. A final test shows that picking each hit card twice still
 * gives the gun one spawn template per card.
 */
using System.Linq;
using TerrariaCards.Projectiles;
using UnityEngine;
using Xunit;

namespace TerrariaCards.Tests
{
    public class CrystalBulletsTests
    {
        private readonly Player owner;
        private readonly Player enemy;
        private readonly GameObject wall;

        public CrystalBulletsTests()
        {
            Host.NewScene();
            owner = Host.Spawn(0, 1);
            // The enemy stands one and a half units out from the wall's left face, where only the
            // middle shard reaches it.
            enemy = Host.Spawn(1, 2, 3f);
            // The wall is centred at x = 5 and is 1 unit wide, so its left face is at x = 4.5 and
            // the enemy at x = 3 stands 1.5 units out from it.
            wall = Host.Wall(5f, 0f, 1f, 10f);
            Host.Pick(owner, "Crystal Bullets");
        }

        private float HitTheWall()
        {
            GameObject bullet = Host.GunOf(owner).Fire()[0];
            // Reports a hit on the left face with a normal pointing to −x, so the shards fly back
            // toward the enemy.
            Host.Hit(bullet, new Vector2(4.5f, 0f), new Vector2(-1f, 0f), wall.transform);
            Host.Run(0.3f);
            return bullet.GetComponent<ProjectileHit>().damage;
        }

        [Fact]
        public void AShardHurtsTheEnemyOutAlongTheNormalOnce()
        {
            float bulletDamage = HitTheWall();

            // Picking the card sets bullet damage to 1.15.
            Assert.Equal(1.15f, bulletDamage, 4);
            // A single shard does 0.15 × 1.15 = 0.1725 damage, leaving 99.8275 of a starting 100.
            // A second shard hit would show up here.
            Assert.Equal(100f - 0.15f * bulletDamage, enemy.data.health, 4);
            // After 0.3 s no shard visual is left in the scene.
            Assert.Empty(Object.FindObjectsOfType<CrystalFragmentVisual>());
        }

        [Fact]
        public void WallsAndOtherClientsShardsDealNothing()
        {
            // The cover spans x 3.75 to 3.85 and y −0.1 to 0.1, on the middle shard's path between
            // the wall face and the enemy.
            GameObject cover = Host.Wall(3.8f, 0f, 0.1f, 0.2f);
            HitTheWall();
            Assert.Equal(100f, enemy.data.health);

            Object.Destroy(cover);
            // The cover is gone, so the gun's owner being another client is the only reason
            // nothing is dealt.
            owner.data.view.OwnerActorNr = 2;
            HitTheWall();
            Assert.Equal(100f, enemy.data.health);
        }

        [Fact]
        public void ImpactsWithinFortyMillisecondsMakeOneBurst()
        {
            GameObject bullet = Host.GunOf(owner).Fire()[0];
            Host.Hit(bullet, new Vector2(4.5f, 0f), new Vector2(-1f, 0f), wall.transform);
            // Runs one 20 ms frame, so the second impact comes 20 ms after the first and adds no
            // visuals to the first burst's three.
            Host.Run(0.02f, 0.02f);
            Host.Hit(bullet, new Vector2(4.5f, 0f), new Vector2(-1f, 0f), wall.transform);
            Assert.Equal(3, Object.FindObjectsOfType<CrystalFragmentVisual>().Length);

            // Two more 20 ms frames put the third impact 60 ms after the first burst. That is past
            // the 40 ms window, so it makes a second burst of three.
            Host.Run(0.04f, 0.02f);
            Host.Hit(bullet, new Vector2(4.5f, 0f), new Vector2(-1f, 0f), wall.transform);
            Assert.Equal(6, Object.FindObjectsOfType<CrystalFragmentVisual>().Length);
        }

        [Fact]
        public void PickingAHitCardTwiceAttachesItsTemplateOnce()
        {
            foreach (string title in new[] { "Crystal Bullets", "Crystal Bullets", "Cursed Bullets", "Cursed Bullets", "Chlorophyte Bullets", "Chlorophyte Bullets" })
                Host.Pick(owner, title);

            ObjectsToSpawn[] spawns = Host.GunOf(owner).objectsToSpawn;
            // Six picks give three entries: one template for each card.
            Assert.Equal(3, spawns.Length);
            Assert.Single(spawns, spawn => spawn.AddToProjectile.GetComponent<CrystalBulletHitEffect>() != null);
            Assert.Single(spawns, spawn => spawn.AddToProjectile.GetComponent<CursedBulletHitEffect>() != null);
            Assert.Single(spawns, spawn => spawn.AddToProjectile.GetComponent<ChlorophyteHoming>() != null);
        }
    }
}
