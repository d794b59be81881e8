/*
 * Steers a projectile toward the nearest living enemy player within 14 units, but only on the
 * projectile owner's client and only while a battle is running. Each frame it keeps or refreshes
 * its target. It then turns the projectile's current velocity by a capped angle and keeps its
 * speed. The first steering frame records a reference direction, and the wanted heading is clamped
 * to within 65 degrees of it, so the shot bends toward the target without swinging fully around.
 */
using UnityEngine;

namespace TerrariaCards.Projectiles
{
    public class ChlorophyteHoming : MonoBehaviour
    {
        /// <summary>
        /// Compared in squared form below, so 14 units is tested as 196.
        /// </summary>
        private const float TargetRange = 14f;

        /// <summary>
        /// At 60 frames per second (deltaTime about 0.0167) this allows roughly 3.7 degrees of turn
        /// per frame.
        /// </summary>
        private const float TurnDegreesPerSecond = 220f;

        /// <summary>
        /// Half-angle of the cone around the captured direction. For a target 90 degrees off that
        /// heading, the wanted heading stops at 65 degrees.
        /// </summary>
        private const float MaxDeviationDegrees = 65f;

        /// <summary>
        /// Seconds between forced nearest-enemy searches. An invalid target triggers a search at
        /// once, whatever the timer says.
        /// </summary>
        private const float RetargetInterval = 0.08f;

        /// <summary>
        /// Below this speed the projectile counts as stopped and is not steered, which also avoids
        /// normalizing a near-zero vector.
        /// </summary>
        private const float MinimumSpeed = 0.1f;

        /// <summary>
        /// Set once, on the first frame that has both a target and enough speed. This is not
        /// necessarily the launch frame.
        /// </summary>
        private Vector3 originalDirection;

        private bool directionCaptured;

        private ProjectileHit projectile;

        private MoveTransform movement;

        private Player target;

        private float retargetTimer;

        private void Update()
        {
            if (projectile == null)
            {
                projectile =
                    GetComponentInParent<ProjectileHit>();
            }

            if (movement == null)
            {
                movement =
                    GetComponentInParent<MoveTransform>();
            }

            // Both components are looked up lazily on parents and cached. If either is missing,
            // nothing is steered this frame.
            if (projectile == null ||
                movement == null)
            {
                return;
            }

            Player owner =
                projectile.ownPlayer;

            if (owner == null ||
                owner.data == null ||
                owner.data.view == null)
            {
                return;
            }

            // Only the client that owns the shooter's view steers; other clients skip steering
            // entirely.
            if (!owner.data.view.IsMine)
            {
                return;
            }

            if (GameManager.instance == null ||
                !GameManager.instance.battleOngoing)
            {
                return;
            }

            float deltaTime =
                TimeHandler.deltaTime;

            // A paused or zero-length frame returns before the retarget timer or the turn is
            // touched.
            if (deltaTime <= 0f)
            {
                return;
            }

            retargetTimer -= deltaTime;

            // Retargets when the interval runs out, or when the cached target has died, stopped
            // playing, shares the owner's team or left the range. The search may return null.
            if (retargetTimer <= 0f ||
                !IsValidTarget(
                    owner,
                    target))
            {
                target =
                    FindNearestEnemy(owner);

                retargetTimer =
                    RetargetInterval;
            }

            if (target == null)
            {
                return;
            }

            Vector3 currentVelocity =
                movement.velocity;

            // Steering is planar: z is dropped from both the velocity and the offset to the
            // target.
            currentVelocity.z = 0f;

            float speed =
                currentVelocity.magnitude;

            if (speed < MinimumSpeed)
            {
                return;
            }

            if (!directionCaptured)
            {
                originalDirection =
                    currentVelocity.normalized;

                directionCaptured = true;
            }

            Vector3 toTarget =
                target.transform.position -
                movement.transform.position;

            toTarget.z = 0f;

            // Skips when the target is within 0.1 units, where the direction to it is unstable.
            if (toTarget.sqrMagnitude < 0.01f)
            {
                return;
            }

            // First clamps the wanted heading to the cone around the captured direction, then
            // turns the current heading toward it by at most this frame's turn budget. Both inputs
            // are unit vectors and the magnitude delta is 0, so the results stay unit length.
            Vector3 limitedDesiredDirection =
                Vector3.RotateTowards(
                    originalDirection,
                    toTarget.normalized,
                    MaxDeviationDegrees *
                        Mathf.Deg2Rad,
                    0f);

            Vector3 newDirection =
                Vector3.RotateTowards(
                    currentVelocity.normalized,
                    limitedDesiredDirection,
                    TurnDegreesPerSecond *
                        Mathf.Deg2Rad *
                        deltaTime,
                    0f);

            // Only the direction changes: the measured speed is reapplied and z ends up 0.
            movement.velocity =
                newDirection.normalized * speed;
        }

        /// <summary>
        /// Rejects null, the owner, dead or non-playing players, teammates and anyone farther than
        /// 14 units in the plane. The distance test here is inclusive.
        /// </summary>
        private bool IsValidTarget(
            Player owner,
            Player candidate)
        {
            if (candidate == null ||
                candidate == owner ||
                candidate.data == null ||
                candidate.data.dead ||
                !candidate.data.isPlaying)
            {
                return false;
            }

            if (candidate.teamID == owner.teamID)
            {
                return false;
            }

            Vector3 toCandidate =
                candidate.transform.position -
                movement.transform.position;

            toCandidate.z = 0f;

            return toCandidate.sqrMagnitude <=
                TargetRange * TargetRange;
        }

        /// <summary>
        /// Scans every Player object in the scene; the retarget interval limits how often this
        /// runs.
        /// </summary>
        private Player FindNearestEnemy(
            Player owner)
        {
            Player[] players =
                FindObjectsOfType<Player>();

            Player nearest = null;

            // The best distance starts at the range squared and the comparison below is strict. A
            // candidate exactly 14 units away therefore passes validation but is never chosen, and
            // ties keep the earlier player in array order.
            float nearestDistanceSqr =
                TargetRange * TargetRange;

            foreach (Player candidate in players)
            {
                if (!IsValidTarget(
                        owner,
                        candidate))
                {
                    continue;
                }

                Vector3 toCandidate =
                    candidate.transform.position -
                    movement.transform.position;

                toCandidate.z = 0f;

                float distanceSqr =
                    toCandidate.sqrMagnitude;

                if (distanceSqr <
                    nearestDistanceSqr)
                {
                    nearestDistanceSqr =
                        distanceSqr;

                    nearest = candidate;
                }
            }

            return nearest;
        }
    }
}
