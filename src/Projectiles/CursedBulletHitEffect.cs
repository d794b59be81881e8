/*
 * Handles a bullet hit on a living player other than the shooter, and only on the shooter's own
 * client. It starts or refreshes a damaging cursed-flame burn on that player, then broadcasts it
 * so other clients show the burn without dealing damage. It always returns canContinue.
 */
using UnityEngine;

namespace TerrariaCards.Projectiles
{
    public class CursedBulletHitEffect : RayHitEffect
    {
        public override HasToReturn DoHitEffect(
            HitInfo hit)
        {
            Player target =
                hit.transform != null
                    ? hit.transform
                        .GetComponentInParent<
                            Player>()
                    : null;

            if (target == null ||
                target.data == null ||
                target.data.dead)
            {
                return HasToReturn.canContinue;
            }

            ProjectileHit projectile =
                GetComponentInParent<
                    ProjectileHit>();

            if (projectile == null)
            {
                return HasToReturn.canContinue;
            }

            Player owner =
                projectile.ownPlayer;

            if (owner == null ||
                owner == target ||
                owner.data == null ||
                owner.data.view == null)
            {
                return HasToReturn.canContinue;
            }

            if (!owner.data.view.IsMine)
            {
                return HasToReturn.canContinue;
            }

            CursedFlameBurn burn =
                target.GetComponent<
                    CursedFlameBurn>();

            // An existing burn component is reused, so repeated hits refresh one burn instead of
            // stacking several.
            if (burn == null)
            {
                burn =
                    target.gameObject.AddComponent<
                        CursedFlameBurn>();
            }

            // The local apply passes the weapon and keeps damage on. The network message carries
            // only who burns whom.
            burn.ApplyBurn(
                owner,
                projectile.ownWeapon);

            CursedBurnNetwork.SendBurn(
                target,
                owner);

            return HasToReturn.canContinue;
        }
    }
}
