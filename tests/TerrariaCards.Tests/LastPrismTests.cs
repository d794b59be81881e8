/*
 * Checks the Last Prism beam against one enemy: damage per tick that grows with the charge, tick
 * rate, walls and reflects, knockback and slow, on-hit effects, and the firing-state network
 * event. The constructor builds a fresh scene for each test. The helpers keep their own copy of
 * the charge time, so the health lost in a frame can be turned back into a number of ticks. That
 * copy stays in step with the gun only while frames run through FiringFrame or TicksWhileFiring
 * and presses end through Release.
 */
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace TerrariaCards.Tests
{
    public class LastPrismTests
    {
        private readonly Player owner;
        private readonly Player enemy;
        private readonly Gun gun;
        private readonly GeneralInput input;
        /// <summary>
        /// Seconds the beam has been held, capped at 3, used to predict the damage of each tick.
        /// </summary>
        private float charge;

        public LastPrismTests()
        {
            Host.NewScene();
            owner = Host.Spawn(0, 1);
            enemy = Host.Spawn(1, 2, 5f);
            // A large pool, so that seconds of ticks never bring the enemy down mid-test.
            enemy.data.health = 1000f;
            Host.Pick(owner, "Last Prism");
            gun = Host.GunOf(owner);
            input = owner.GetComponent<GeneralInput>();
        }

        /// <summary>
        /// Damage multiplier for a charge time: 1 at no charge, 1.75 at 1.5 s, and 2.5 from 3 s on,
        /// because Mathf.Lerp clamps its fraction.
        /// </summary>
        private static float ChargeFactor(float chargeTime) => Mathf.Lerp(1f, 2.5f, chargeTime / 3f);

        /// <summary>Runs one firing frame and gives the number of damage ticks the enemy took in it.</summary>
        private int FiringFrame(float frame)
        {
            float before = enemy.data.health;
            EngineLoop.RunFrame(frame);
            charge = Mathf.Min(charge + frame, 3f);
            // Rounding absorbs float error: a frame that dealt three ticks at factor 2 with gun
            // damage 1 loses 6 health, and 6 / (1 × 2) gives 3.
            return Mathf.RoundToInt((before - enemy.data.health) / (gun.damage * ChargeFactor(charge)));
        }

        private int TicksWhileFiring(float seconds, float frame)
        {
            int ticks = 0;
            // The frame count is rounded, so 1 s in 0.1 s frames runs exactly ten frames.
            for (int i = 0; i < Mathf.RoundToInt(seconds / frame); i++)
                ticks += FiringFrame(frame);
            return ticks;
        }

        private void Release()
        {
            // One released frame lets the gun see the button go up before the local charge is
            // zeroed to match.
            input.shootIsPressed = false;
            EngineLoop.RunFrame(Host.Frame);
            charge = 0f;
            // Pressing again means the next frames start a fresh charge.
            input.shootIsPressed = true;
        }

        /// <summary>
        /// Inactive children are included, so a beam only counts if its renderer is enabled.
        /// </summary>
        private bool BeamsShown() =>
            owner.GetComponentsInChildren<LineRenderer>(true).Any(line => line.enabled && line.gameObject.name.StartsWith("Last Prism Beam"));

        /// <summary>
        /// Single throws if no source, or more than one, plays a clip with that name ending.
        /// </summary>
        private AudioSource Source(string clipName) =>
            owner.GetComponentsInChildren<AudioSource>().Single(source => source.clip != null && source.clip.name.EndsWith(clipName));

        [Fact]
        public void HeldFireChargesABeamThatHurtsTheEnemyEachTick()
        {
            input.shootIsPressed = true;
            float firstFactor = 0f;
            float lastFactor = 0f;
            int ticks = 0;
            for (int frame = 0; frame < 240; frame++)
            {
                float before = enemy.data.health;
                EngineLoop.RunFrame(Host.Frame);
                charge = Mathf.Min(charge + Host.Frame, 3f);
                // The surge sounds once the charge is full, and not before.
                Assert.Equal(charge / 3f >= 0.999f, Source("LastPrism_PowerfulSurge").isPlaying);
                float lost = before - enemy.data.health;
                if (lost <= 0f)
                    continue;
                // Each frame with damage must match exactly one tick at the current charge.
                Assert.Equal(gun.damage * ChargeFactor(charge), lost, 3);
                firstFactor = ticks == 0 ? lost / gun.damage : firstFactor;
                lastFactor = lost / gun.damage;
                ticks++;
            }

            // The first tick lands at almost no charge, so its factor sits just above 1.
            Assert.InRange(firstFactor, 1f, 1.05f);
            Assert.Equal(2.5f, lastFactor, 3);
            // attackSpeed 0.24 gives a tick every 0.08 s.
            Assert.InRange(ticks, 49, 50);
            Assert.True(Source("LastPrism_Ambience").isPlaying);
        }

        [Fact]
        public void TickRateFollowsAttackSpeedWithinItsClampAndReleaseResetsTheCharge()
        {
            input.shootIsPressed = true;
            (float attackSpeed, float multiplier, int ticksInTwoSeconds)[] cases =
            {
                (0.3f, 1f, 20), (0.3f, 2f, 40), (0.003f, 1f, 80), (3f, 1f, 5)
            };
            // The cases give intervals of attackSpeed / 3 / multiplier, clamped: 0.3 gives 0.1 s
            // (20 ticks), a multiplier of 2 halves that to 40, and 0.003 would give 0.001 s but is
            // held to 0.025 s (80). A value of 3 would give 1 s but is held to 0.4 s (5).
            foreach (var (attackSpeed, multiplier, expected) in cases)
            {
                gun.attackSpeed = attackSpeed;
                gun.attackSpeedMultiplier = multiplier;
                // One tick of slack for a tick that falls right at the end of the window.
                Assert.InRange(TicksWhileFiring(2f, 0.01f), expected - 1, expected);
                // Without a release the charge would carry over into the next case.
                Release();
            }

            // A fresh press starts from no charge.
            gun.attackSpeed = 0.3f;
            gun.attackSpeedMultiplier = 1f;
            float before = enemy.data.health;
            Host.Run(0.1f, 0.1f);
            // A single 0.1 s frame deals one tick at the factor for 0.1 s of charge, about 1.05.
            Assert.Equal(gun.damage * ChargeFactor(0.1f), before - enemy.data.health, 3);

            // A one-second frame catches up at most four ticks.
            Assert.Equal(4, FiringFrame(1f));
        }

        [Fact]
        public void WallsStopTheBeamAndReflectsBounceIt()
        {
            input.shootIsPressed = true;
            enemy.transform.position = new Vector3(10f, 0f, 0f);
            // The first wall blocks the straight shot, so no tick lands at all.
            GameObject wall = Host.Wall(5f, 0f, 1f, 40f);
            Assert.Equal(0, TicksWhileFiring(1f, 0.1f));

            Object.Destroy(wall);
            // The second wall takes the diagonal aim, and the enemy is not on that line, so
            // nothing lands without a bounce.
            Host.Wall(0f, 5f, 100f, 1f);
            enemy.transform.position = new Vector3(9f, 0f, 0f);
            Host.Aim(owner, new Vector3(1f, 1f, 0f));
            Assert.Equal(0, TicksWhileFiring(1f, 0.1f));

            // A single reflect sends the beam off that wall, and some tick lands within 3 s.
            gun.reflects = 1;
            Assert.True(TicksWhileFiring(3f, 0.1f) > 0);
        }

        [Fact]
        public void KnockbackAndSlowFollowTheGun()
        {
            // A tick every 0.1 s.
            gun.attackSpeed = 0.3f;
            input.shootIsPressed = true;
            TicksWhileFiring(1f, 0.1f);
            // With no knockback and no slow on the gun, ten ticks add neither.
            Assert.Empty(enemy.GetComponent<HealthHandler>().forces);
            Assert.Empty(enemy.GetComponent<CharacterStatModifiers>().slows);

            gun.knockback = 0.5f;
            gun.slow = 0.3f;
            enemy.data.block.blocking = true;
            TicksWhileFiring(1f, 0.1f);
            // While blocking, ten ticks add only five forces of magnitude 10 and no slow at all.
            Assert.Equal(5, enemy.GetComponent<HealthHandler>().forces.Count);
            Assert.All(enemy.GetComponent<HealthHandler>().forces, force => Assert.Equal(10f, force.magnitude, 3));
            Assert.Empty(enemy.GetComponent<CharacterStatModifiers>().slows);

            enemy.data.block.blocking = false;
            TicksWhileFiring(1f, 0.1f);
            // Unblocked, every one of the ten ticks adds a slow equal to the gun's value.
            Assert.Equal(10, enemy.GetComponent<CharacterStatModifiers>().slows.Count);
            Assert.All(enemy.GetComponent<CharacterStatModifiers>().slows, slow => Assert.Equal(0.3f, slow));

            // Frames shorter than a tick still apply both, on the ticks that fall due.
            enemy.GetComponent<HealthHandler>().forces.Clear();
            enemy.GetComponent<CharacterStatModifiers>().slows.Clear();
            TicksWhileFiring(1f, 0.01f);
            // With 0.01 s frames the counts differ from the 0.1 s case: four forces and five
            // slows.
            Assert.Equal(4, enemy.GetComponent<HealthHandler>().forces.Count);
            Assert.Equal(5, enemy.GetComponent<CharacterStatModifiers>().slows.Count);
        }

        [Fact]
        public void OfflinePoisonAndStunComeFromOtherCardsWithinTheirCooldowns()
        {
            GameObject poison = new GameObject("Poison");
            poison.AddComponent<RayHitPoison>().time = 1f;
            GameObject stun = new GameObject("Stun");
            stun.AddComponent<StunPlayer>().time = 0.5f;
            // The spawn entry carries poison on the projectile and stun as an effect, and the beam
            // must copy them.
            gun.objectsToSpawn = gun.objectsToSpawn.Append(new ObjectsToSpawn { AddToProjectile = poison, effect = stun }).ToArray();
            input.shootIsPressed = true;

            // Online, the effects are not applied at all.
            TicksWhileFiring(0.5f, 0.1f);
            Assert.Empty(enemy.GetComponent<DamageOverTime>().damages);
            Assert.Empty(enemy.data.stunHandler.stuns);

            PhotonNetwork.OfflineMode = true;
            TicksWhileFiring(1.5f, 0.1f);
            // Offline, 1.5 s of ticks give two poisons and three stuns, so each effect has a
            // cooldown. Every stun lasts 0.3 s instead of the 0.5 s set on the component.
            Assert.Equal(2, enemy.GetComponent<DamageOverTime>().damages.Count);
            Assert.Equal(3, enemy.data.stunHandler.stuns.Count);
            Assert.All(enemy.data.stunHandler.stuns, time => Assert.Equal(0.3f, time));
        }

        [Fact]
        public void TheOwnerSendsItsFiringStateWhenItStartsAndStops()
        {
            PhotonNetwork.InRoom = true;
            input.shootIsPressed = true;
            Host.Run(0.5f);
            input.shootIsPressed = false;
            Host.Run(0.5f);

            // Only events with this code are the beam's state; other raised events are ignored.
            RaisedEvent[] sent = PhotonNetwork.RaisedEvents.Where(raised => raised.Code == 175).ToArray();
            object[] first = (object[])sent.First().Content;
            object[] last = (object[])sent.Last().Content;
            Assert.Equal(1, first[0]);
            Assert.Equal(true, first[1]);
            Assert.True(sent.First().Reliable);
            Assert.Equal(false, last[1]);
            Assert.True(sent.Last().Reliable);
            // Stopping is sent once, while starting may be sent more than once.
            Assert.Single(sent, raised => Equals(((object[])raised.Content)[1], false));
        }

        [Fact]
        public void ARemoteCopyFollowsOnlyValidStateFromItsOwnerAndDealsNoDamage()
        {
            PhotonNetwork.InRoom = true;
            owner.data.view.OwnerActorNr = 2;
            // An eight-item payload: firing flag second and charge time third.
            object[] State(float chargeTime) => new object[] { 1, true, chargeTime, 1f, 0f, 0f, 0f, 0f };
            void Deliver(object content, int sender)
            {
                PhotonNetwork.DeliverEvent(new EventData { Code = 175, CustomData = content, Sender = sender });
                EngineLoop.RunFrame(Host.Frame);
            }

            // Sender 3 is not the owning actor 2, so the beam stays hidden.
            Deliver(State(1f), 3);
            Assert.False(BeamsShown());
            // Seven items is too short and is ignored, and a NaN charge is rejected the same way.
            Deliver(State(1f).Take(7).ToArray(), 2);
            Assert.False(BeamsShown());
            Deliver(State(float.NaN), 2);
            Assert.False(BeamsShown());

            Deliver(State(1f), 2);
            Assert.True(BeamsShown());
            // The beam still shows 0.4 s after the last state but is hidden by 0.5 s, so it times
            // out without fresh updates.
            Host.Run(0.4f);
            Assert.True(BeamsShown());
            Host.Run(0.1f);
            Assert.False(BeamsShown());
            // The remote copy only draws the beam; the enemy keeps all its health.
            Assert.Equal(1000f, enemy.data.health);
        }
    }
}
