/*
 * Picks each stat card on a freshly spawned player and checks the gun's values afterward. The
 * expected numbers imply a base gun of damage 1, attack speed 0.3 and ten rounds of ammo.
 */
using TerrariaCards.Patches;
using TerrariaCards.Projectiles;
using UnityEngine;
using Xunit;

namespace TerrariaCards.Tests
{
    public class StatCardTests
    {
        private readonly Player player;
        private readonly Gun gun;

        public StatCardTests()
        {
            Host.NewScene();
            player = Host.Spawn(0, 1);
            gun = Host.GunOf(player);
        }

        [Fact]
        public void TerraBladeScalesTheGunAndRidesEveryShot()
        {
            Host.Pick(player, "Terra Blade");

            Assert.Equal(1.75f, gun.damage, 4);
            // A lower attack speed value means faster firing: 0.3 × 0.74 ≈ 0.222.
            Assert.Equal(0.3f * 0.74f, gun.attackSpeed, 4);
            Assert.Equal(2f, gun.projectileSize, 4);
            Assert.Equal(1.25f, gun.projectileSpeed, 4);
            Assert.Equal(new Color(0.1f, 1f, 0.35f), gun.projectileColor);
            GameObject bullet = gun.Fire()[0];
            Assert.NotNull(bullet.GetComponentInChildren<TerraBladeProjectile>());
        }

        [Fact]
        public void MinisharkDoublesFireRateAndQuadruplesAmmo()
        {
            Host.Pick(player, "Minishark");

            // Half of 0.3, and ammo 10 × 4 = 40 from "Ammo +300%".
            Assert.Equal(0.15f, gun.attackSpeed, 4);
            Assert.Equal(0.6f, gun.damage, 4);
            Assert.Equal(0.7f, gun.projectileSize, 4);
            Assert.Equal(40, gun.GetComponent<GunAmmo>().maxAmmo);
        }

        [Fact]
        public void MegasharkMarksItsAmmoUntilTheCardIsRemoved()
        {
            GunAmmo ammo = gun.GetComponent<GunAmmo>();
            Host.Pick(player, "Megashark");

            // 0.3 / 2.5 = 0.12 and 10 × 5 = 50 rounds.
            Assert.Equal(0.12f, gun.attackSpeed, 4);
            Assert.Equal(1.2f, gun.damage, 4);
            Assert.Equal(0.8f, gun.projectileSize, 4);
            Assert.Equal(50, ammo.maxAmmo);
            Assert.Single(ammo.GetComponentsInChildren<MegasharkAmmoMarker>());

            Host.Pick(player, "Megashark");
            // A second pick multiplies again, 50 × 5 = 250, but adds no second marker.
            Assert.Equal(250, ammo.maxAmmo);
            Assert.Single(ammo.GetComponentsInChildren<MegasharkAmmoMarker>());

            // The marker stays while a copy is still held.
            Host.Card("Megashark").GetComponent<ApplyCardStats>().Unpick(player);
            Host.Run(Host.Frame);
            Assert.NotNull(ammo.GetComponent<MegasharkAmmoMarker>());

            Host.Card("Megashark").GetComponent<ApplyCardStats>().Unpick(player);
            // After the last copy is removed, the marker is only gone once the next frame has run.
            Assert.NotNull(ammo.GetComponent<MegasharkAmmoMarker>());
            Host.Run(Host.Frame);
            Assert.Null(ammo.GetComponent<MegasharkAmmoMarker>());
        }

        [Fact]
        public void MeteorShotAddsABounce()
        {
            Host.Pick(player, "Meteor Shot");

            Assert.Equal(1.1f, gun.damage, 4);
            Assert.Equal(1, gun.reflects);
        }
    }
}
