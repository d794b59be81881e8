/*
 * Runs a three-second cursed-flame burn on the player it is attached to, dealing 2% of max health
 * per second in quarter-second ticks. ApplyBurn starts or refreshes the burn and adds the visual
 * component. Update counts the time down and removes this component when the burn ends, the target
 * dies or the battle stops; OnDestroy then removes the visuals too. Damage is dealt only when the
 * burn was started with damage on and this client owns the shooter's view.
 */
using UnityEngine;

namespace TerrariaCards.Projectiles
{
    public class CursedFlameBurn : MonoBehaviour
    {
        private const float BurnDuration = 3f;

        private const float DamagePerSecond = 0.02f;

        private const float TickInterval = 0.25f;

        private Player target;

        private Player owner;

        private GameObject sourceWeapon;

        private float remainingTime;

        private float tickTimer;

        private bool applyDamage;

        private void Awake()
        {
            // Expects to be added to the Player's own GameObject. With no Player there, Update
            // destroys it at once.
            target = GetComponent<Player>();
        }

        /// <summary>
        /// Each call resets the duration to 3 seconds and replaces the owner, weapon and damage
        /// flag with the latest caller's values.
        /// </summary>
        public void ApplyBurn(
            Player newOwner,
            GameObject newWeapon,
            bool shouldApplyDamage = true)
        {
            owner = newOwner;

            sourceWeapon = newWeapon;

            applyDamage = shouldApplyDamage;

            remainingTime = BurnDuration;

            // A running tick clock is kept, so reapplying neither delays nor hurries the next
            // tick.
            if (tickTimer <= 0f)
            {
                tickTimer = TickInterval;
            }

            if (GetComponent<
                CursedFlameVisuals>() == null)
            {
                gameObject.AddComponent<
                    CursedFlameVisuals>();
            }
        }

        private void Update()
        {
            if (remainingTime <= 0f ||
                target == null ||
                target.data == null ||
                target.data.dead ||
                GameManager.instance == null ||
                !GameManager.instance.battleOngoing)
            {
                Destroy(this);
                return;
            }

            float deltaTime =
                TimeHandler.deltaTime;

            // Time counts down even for non-damaging copies, so they expire like the damaging one.
            remainingTime -= deltaTime;

            if (!applyDamage)
            {
                return;
            }

            if (owner == null ||
                owner.data == null ||
                owner.data.view == null)
            {
                return;
            }

            if (!owner.data.view.IsMine)
            {
                return;
            }

            tickTimer -= deltaTime;

            // Checking the time left at the start of this frame lets the tick due at expiry land,
            // 12 in all, while none lands after it.
            if (tickTimer <= 0f &&
                remainingTime + deltaTime > 0f)
            {
                // Adding the interval instead of resetting the timer keeps the 0.25 second cadence
                // despite uneven frames.
                tickTimer += TickInterval;

                HealthHandler health =
                    target.data
                        .healthHandler;

                if (health != null)
                {
                    // Each tick is 0.5% of max health, so 0.5 for 100 max health, and the full
                    // burn deals 6% (6 for 100).
                    float damage =
                        target.data.maxHealth *
                        DamagePerSecond *
                        TickInterval;

                    health.CallTakeDamage(
                        Vector2.up * damage,
                        target.transform.position,
                        sourceWeapon,
                        owner,
                        true);
                }
            }
        }

        private void OnDestroy()
        {
            CursedFlameVisuals visuals =
                GetComponent<
                    CursedFlameVisuals>();

            if (visuals != null)
            {
                Destroy(visuals);
            }
        }
    }
}
