/*
 * Checks the Cursed Bullets card. A hit sets a burn with visuals on the struck player. The burn
 * ticks down health for three seconds, is refreshed by a second hit rather than stacked, and ends
 * when the battle stops or the target dies. It then removes its components and particles. Over the
 * network only the shooter's client announces a burn. A received burn is accepted only from the
 * client that owns the shooter, and on a receiving client it shows visuals without costing health.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using TerrariaCards.Projectiles;
using UnityEngine;
using Xunit;

namespace TerrariaCards.Tests
{
    public class CursedBulletsTests
    {
        /// <summary>
        /// One tick of burn damage is 100 × 0.02 × 0.25 = 0.5 health.
        /// </summary>
        private const float Tick = 100f * 0.02f * 0.25f;

        private readonly Player owner;
        private readonly Player enemy;

        public CursedBulletsTests()
        {
            Host.NewScene();
            owner = Host.Spawn(0, 1);
            enemy = Host.Spawn(1, 2, 5f);
            Host.Pick(owner, "Cursed Bullets");
        }

        /// <summary>
        /// Reports a hit at the target's own position with the target as the struck transform,
        /// skipping the bullet's flight.
        /// </summary>
        private void Shoot(Player target) => Host.Hit(Host.GunOf(owner).Fire()[0], target.transform.position, new Vector2(-1f, 0f), target.transform);

        [Fact]
        public void AHitBurnsTheEnemyForThreeSeconds()
        {
            Shoot(enemy);
            Assert.NotNull(enemy.GetComponent<CursedFlameVisuals>());
            Host.Run(3.1f);

            // Twelve ticks in the 3.1 s run, one every 0.25 s, take 6 health and leave 94.
            Assert.Equal(100f - 12 * Tick, enemy.data.health, 3);
            Assert.Null(enemy.GetComponent<CursedFlameBurn>());
            Assert.Null(enemy.GetComponent<CursedFlameVisuals>());
            Assert.Empty(Object.FindObjectsOfType<ParticleSystem>());
        }

        [Fact]
        public void ASecondHitRefreshesTheBurnWithoutStacking()
        {
            Shoot(enemy);
            Host.Run(2f);
            Shoot(enemy);
            Assert.Single(enemy.GetComponentsInChildren<CursedFlameBurn>());
            Host.Run(3.5f);

            // The refresh at 2 s makes the burn last until 5 s. That gives 20 ticks of 0.25 s in
            // the 5.5 s run, which is 10 health.
            Assert.Equal(100f - 20 * Tick, enemy.data.health, 3);
        }

        [Fact]
        public void TheBurnEndsOutOfBattleOrWhenTheTargetDies()
        {
            Shoot(enemy);
            Host.Run(0.6f);
            GameManager.instance.battleOngoing = false;
            Host.Run(Host.Frame);
            Assert.Null(enemy.GetComponent<CursedFlameBurn>());

            GameManager.instance.battleOngoing = true;
            Shoot(enemy);
            enemy.data.dead = true;
            Host.Run(Host.Frame);
            Assert.Null(enemy.GetComponent<CursedFlameBurn>());
            // Only the first burn's two ticks, at 0.25 s and 0.5 s of its 0.6 s, cost health. The
            // second burn ends in its first frame because the target is dead.
            Assert.Equal(100f - 2 * Tick, enemy.data.health, 3);
        }

        [Fact]
        public void BurnsCrossTheNetworkFromTheShootersClientOnly()
        {
            PhotonNetwork.InRoom = true;
            // Hitting yourself gives no burn and raises no event.
            Shoot(owner);
            Assert.Null(owner.GetComponent<CursedFlameBurn>());
            Assert.Empty(PhotonNetwork.RaisedEvents);

            Shoot(enemy);
            RaisedEvent sent = Assert.Single(PhotonNetwork.RaisedEvents);
            Assert.Equal(174, sent.Code);
            // The payload is the struck player's view ID (2) followed by the shooter's view ID
            // (1).
            Assert.Equal(new object[] { 2, 1 }, (object[])sent.Content);

            // Another client's player, seen here, burns a third player.
            Host.Spawn(0, 3, -5f, 0f, 2);
            Player victim = Host.Spawn(1, 4, 5f, 3f, 3);
            // Sender 3 does not own shooter view 3, so the event is ignored.
            PhotonNetwork.DeliverEvent(new EventData { Code = 174, CustomData = new object[] { 4, 3 }, Sender = 3 });
            Assert.Null(victim.GetComponent<CursedFlameBurn>());

            PhotonNetwork.DeliverEvent(new EventData { Code = 174, CustomData = new object[] { 4, 3 }, Sender = 2 });
            Assert.NotNull(victim.GetComponent<CursedFlameVisuals>());
            Host.Run(1f);
            // The burn arrived over the network, so its visuals appear here but it takes no health
            // from the victim.
            Assert.Equal(100f, victim.data.health);
        }
    }
}
