/*
 * Checks the Chlorophyte Bullets card. Each test gets a fresh scene with the owner on team 0 at
 * the origin and an enemy on team 1 at (6, 4), then picks the card. A bullet fired to the right
 * must curve toward the enemy without changing speed, turn at a limited rate, and stop turning at
 * a set angle from its launch heading. It must also fly straight when the only other player is a
 * teammate, is dead, is too far away, or when the gun belongs to another client.
 */
using System;
using UnityEngine;
using Xunit;

namespace TerrariaCards.Tests
{
    public class ChlorophyteBulletsTests
    {
        private readonly Player owner;
        private readonly Player enemy;

        public ChlorophyteBulletsTests()
        {
            Host.NewScene();
            owner = Host.Spawn(0, 1);
            enemy = Host.Spawn(1, 2, 6f, 4f);
            Host.Pick(owner, "Chlorophyte Bullets");
        }

        private MoveTransform FireRight() => Host.GunOf(owner).Fire()[0].GetComponent<MoveTransform>();

        /// <summary>
        /// Heading in degrees, counterclockwise from +x; for example, a velocity of (1, 1) gives 45
        /// and a straight-right shot gives 0.
        /// </summary>
        private static float Heading(Vector3 velocity) => (float)(Math.Atan2(velocity.y, velocity.x) * 180.0 / Math.PI);

        [Fact]
        public void BulletsBendTowardANearbyEnemy()
        {
            // Picking the card leaves the gun's damage at 0.9.
            Assert.Equal(0.9f, Host.GunOf(owner).damage, 4);
            MoveTransform bullet = FireRight();
            Host.Run(0.1f);

            // After 0.1 s (six frames) the bullet must have gained upward speed toward the enemy,
            // which stands 4 units above the firing line.
            Assert.True(bullet.velocity.y > 0.5f);
            Assert.Equal(Gun.BaseBulletSpeed, bullet.velocity.magnitude, 3);
        }

        [Fact]
        public void TurningIsLimitedInRateAndToAConeAroundTheLaunchHeading()
        {
            enemy.transform.position = new Vector3(0f, 6f, 0f);
            MoveTransform bullet = FireRight();
            float heading = 0f;
            for (int frame = 0; frame < 60; frame++)
            {
                EngineLoop.RunFrame(Host.Frame);
                float next = Heading(bullet.velocity);
                // Limits turning to 220 degrees a second, which is about 3.67 degrees in one 1/60
                // s frame, with 0.01 degrees of slack.
                Assert.True(next - heading <= 220f * Host.Frame + 0.01f);
                // The enemy is straight above, 90 degrees off the launch heading, yet the heading
                // must never pass 65 degrees. At roughly 3.67 degrees a frame it reaches 65 well
                // before the 60 frames end.
                Assert.True(next <= 65.01f);
                heading = next;
            }
            Assert.Equal(65f, heading, 1);
        }

        [Fact]
        public void TeammatesTheDeadFarPlayersAndOtherClientsBulletsAreLeftAlone()
        {
            void AssertNotSteered()
            {
                MoveTransform bullet = FireRight();
                Host.Run(0.3f);
                Assert.Equal(Gun.BaseBulletSpeed, bullet.velocity.x, 4);
                Assert.Equal(0f, bullet.velocity.y, 4);
            }

            enemy.teamID = 0;
            AssertNotSteered();

            enemy.teamID = 1;
            enemy.data.dead = true;
            AssertNotSteered();

            enemy.data.dead = false;
            // At (0, 14) the enemy is 14 units away, against about 7.2 units at (6, 4), so the
            // homing range lies somewhere between the two.
            enemy.transform.position = new Vector3(0f, 14f, 0f);
            AssertNotSteered();

            enemy.transform.position = new Vector3(6f, 4f, 0f);
            // NewScene sets the local actor number to 1, so an owner actor of 2 makes this gun
            // another client's.
            owner.data.view.OwnerActorNr = 2;
            AssertNotSteered();
        }
    }
}
