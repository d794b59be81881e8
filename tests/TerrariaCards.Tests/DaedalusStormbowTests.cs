/*
 * Checks the Daedalus Stormbow card. After the pick, each shot is three arrows at 0.35 damage.
 * Each arrow starts 8 to 10 units above the aim point, within 3.5 units to either side, and moves
 * at least at speed 18 straight at that point. Arrows launch one after another in the order of
 * their view ID mod 3. A controller aims 12 units along the gun. Arrows fired by another client's
 * gun wait until that client sends a target. A hit leaves sparkles that remove themselves.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using TerrariaCards.Projectiles;
using UnityEngine;
using Xunit;

namespace TerrariaCards.Tests
{
    public class DaedalusStormbowTests
    {
        private static readonly Vector2 AimPoint = new Vector2(10f, 2f);

        private readonly Player owner;
        private readonly Gun gun;

        public DaedalusStormbowTests()
        {
            Host.NewScene();
            owner = Host.Spawn(0, 1);
            gun = Host.GunOf(owner);
            Host.Pick(owner, "Daedalus Stormbow");
            // Camera.ScreenToWorldPoint returns its input unchanged, so the mouse position set
            // next is also the world aim point.
            new GameObject("Main Camera", typeof(Camera), typeof(MainCam));
            Input.mousePosition = AimPoint;
        }

        private static void AssertFallsAt(GameObject bullet, Vector2 target)
        {
            Vector2 position = bullet.transform.position;
            Vector2 velocity = bullet.GetComponent<MoveTransform>().velocity;
            Assert.InRange(position.y - target.y, 8f, 10f);
            Assert.InRange(position.x - target.x, -3.5f, 3.5f);
            Assert.True(velocity.magnitude >= 18f);
            // A dot product of 1 between unit vectors means the arrow heads straight at the
            // target.
            Assert.Equal(1f, Vector2.Dot(velocity.normalized, (target - position).normalized), 4);
        }

        /// <summary>
        /// An arrow counts as waiting only while its movement, trail and sprite are all disabled.
        /// </summary>
        private static bool Waiting(GameObject bullet) =>
            !bullet.GetComponent<MoveTransform>().enabled && !bullet.GetComponent<RayCastTrail>().enabled && !bullet.GetComponent<SpriteRenderer>().enabled;

        private static int ViewId(GameObject bullet) => bullet.GetComponent<PhotonView>().ViewID;

        [Fact]
        public void EveryShotFallsFromAboveTheAimPoint()
        {
            Assert.Equal(3, gun.numberOfProjectiles);
            Assert.Equal(0.35f, gun.bulletDamageMultiplier, 4);

            GameObject[] bullets = gun.Fire();
            Assert.Equal(3, bullets.Length);
            foreach (GameObject bullet in bullets)
            {
                AssertFallsAt(bullet, AimPoint);
                Assert.Equal(0.35f, bullet.GetComponent<ProjectileHit>().damage, 4);
                Assert.NotNull(bullet.GetComponent<StormbowArrowVisuals>());
            }
        }

        [Fact]
        public void ArrowsLaunchStaggeredByViewId()
        {
            // Sorts the volley by view ID mod 3, then asserts that the three arrows cover residues
            // 0, 1 and 2.
            GameObject[] bullets = gun.Fire().OrderBy(bullet => ViewId(bullet) % 3).ToArray();
            Assert.Equal(new[] { 0, 1, 2 }, bullets.Select(bullet => ViewId(bullet) % 3));
            Assert.False(Waiting(bullets[0]));
            // Two 20 ms frames (40 ms in all). The residue-0 arrow is already in flight, residues
            // 1 and 2 are still waiting, and the waiting arrow already carries its speed of 18.
            Host.Run(0.04f, 0.02f);
            Assert.True(Waiting(bullets[1]));
            Assert.True(Waiting(bullets[2]));
            Assert.Equal(18f, bullets[1].GetComponent<MoveTransform>().velocity.magnitude, 3);

            // By 80 ms the residue-1 arrow has launched and residue 2 still waits. It has launched
            // by 140 ms.
            Host.Run(0.04f, 0.02f);
            Assert.False(Waiting(bullets[1]));
            Assert.True(Waiting(bullets[2]));

            Host.Run(0.06f, 0.02f);
            Assert.False(Waiting(bullets[2]));
        }

        [Fact]
        public void AControllerAimsTwelveUnitsAlongTheGun()
        {
            // The expected point (12, 0) is twelve units out along +x from the owner at the
            // origin.
            owner.GetComponent<GeneralInput>().inputType = GeneralInput.InputType.Controller;
            foreach (GameObject bullet in gun.Fire())
                AssertFallsAt(bullet, new Vector2(12f, 0f));
        }

        [Fact]
        public void RemoteArrowsWaitForTheirOwnersTarget()
        {
            PhotonNetwork.InRoom = true;
            // The local actor number is 1, so an owner of 2 makes every fired arrow remote.
            owner.data.view.OwnerActorNr = 2;
            // A target payload is the arrow's view ID followed by the aim point's x and y.
            object[] Target(int viewId) => new object[] { viewId, AimPoint.x, AimPoint.y };

            // The residue-0 arrow launches without delay when local, so here it waits only for its
            // target, with zero velocity.
            GameObject bullet = gun.Fire().First(fired => ViewId(fired) % 3 == 0);
            Assert.True(Waiting(bullet));
            Assert.Equal(Vector3.zero, bullet.GetComponent<MoveTransform>().velocity);

            // Actor 3 does not own the gun, so its target is ignored.
            PhotonNetwork.DeliverEvent(new EventData { Code = 176, CustomData = Target(ViewId(bullet)), Sender = 3 });
            Assert.True(Waiting(bullet));

            PhotonNetwork.DeliverEvent(new EventData { Code = 176, CustomData = Target(ViewId(bullet)), Sender = 2 });
            Assert.False(Waiting(bullet));
            AssertFallsAt(bullet, AimPoint);

            // A target that comes before its arrow is used when the arrow arrives.
            int nextId = ViewId(bullet) + 3;
            // Adding 3 to the view ID keeps residue 0, so this arrow needs no stagger delay and
            // should launch as soon as it is fired.
            PhotonNetwork.DeliverEvent(new EventData { Code = 176, CustomData = Target(nextId), Sender = 2 });
            GameObject early = gun.Fire().Single(fired => ViewId(fired) == nextId);
            Assert.False(Waiting(early));
            AssertFallsAt(early, AimPoint);
        }

        [Fact]
        public void AHitShowsImpactSparklesThatClearThemselves()
        {
            // The wall is centred at (10, 0) and is 4 wide and 1 high, so the upward-facing hit at
            // (10, 0.5) lands on its top face.
            GameObject wall = Host.Wall(10f, 0f, 4f, 1f);
            GameObject bullet = gun.Fire()[0];
            Host.Hit(bullet, new Vector2(10f, 0.5f), Vector2.up, wall.transform);
            Assert.Single(Object.FindObjectsOfType<StormbowSparkleBurst>());

            // Within 0.4 s no sparkle burst is left.
            Host.Run(0.4f);
            Assert.Empty(Object.FindObjectsOfType<StormbowSparkleBurst>());
        }
    }
}
