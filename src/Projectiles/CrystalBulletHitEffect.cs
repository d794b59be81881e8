/*
 * Turns each bullet impact into three short crystal shards fanned around the surface normal. Each
 * shard lives on its own GameObject, so it outlives the bullet. DoHitEffect reads owner, weapon
 * and damage from the parent ProjectileHit and decides once whether this client may deal damage.
 * CrystalFragmentVisual then animates each shard along a fixed 1.5-unit path for 0.22 seconds.
 * Only on the client that owns the shooter's view does a shard sweep its path with 2D raycasts and
 * damage the first living non-owner player it meets; on other clients the shards are visual only.
 */
using System;
using UnityEngine;

namespace TerrariaCards.Projectiles
{
    public class CrystalBulletHitEffect : RayHitEffect
    {
        /// <summary>
        /// Starts 10 seconds in the past so the first impact always passes the 0.04 second
        /// throttle.
        /// </summary>
        private float lastImpactTime = -10f;

        public override HasToReturn DoHitEffect(
            HitInfo hit)
        {
            // A hit less than 0.04 seconds after the last accepted one on this instance spawns
            // nothing, but still lets the bullet continue.
            if (Time.time - lastImpactTime < 0.04f)
            {
                return HasToReturn.canContinue;
            }

            lastImpactTime = Time.time;

            ProjectileHit sourceProjectile =
                GetComponentInParent<
                    ProjectileHit>();

            Player owner =
                sourceProjectile != null
                    ? sourceProjectile.ownPlayer
                    : null;

            GameObject weapon =
                sourceProjectile != null
                    ? sourceProjectile.ownWeapon
                    : null;

            // Each shard carries 15% of the bullet's damage, so 55 becomes 8.25. With no
            // ProjectileHit the damage is 0, and the shards cannot hurt anyone.
            float damage =
                sourceProjectile != null
                    ? sourceProjectile.damage *
                        0.15f
                    : 0f;

            // Computed once per hit and passed to every shard, so only the client owning the
            // shooter's view raycasts and deals damage.
            bool authoritative =
                owner != null &&
                owner.data != null &&
                owner.data.view != null &&
                owner.data.view.IsMine &&
                weapon != null;

            Vector2 normal =
                hit.normal;

            // A near-zero normal falls back to straight up, so the rotation and normalizing still
            // yield a direction.
            if (normal.sqrMagnitude < 0.001f)
            {
                normal = Vector2.up;
            }

            normal.Normalize();

            int fragmentCount = 3;

            float spreadDegrees = 35f;

            for (
                int fragmentIndex = 0;
                fragmentIndex < fragmentCount;
                fragmentIndex++)
            {
                // Indices 0, 1 and 2 give -35, 0 and +35 degrees around the normal, so the middle
                // shard follows the normal.
                float angle =
                    (fragmentIndex - 1) *
                    spreadDegrees;

                Vector2 fragmentDirection =
                    Quaternion.Euler(
                        0f,
                        0f,
                        angle) * normal;

                CreateFragment(
                    hit.point,
                    fragmentDirection,
                    fragmentIndex,
                    owner,
                    weapon,
                    damage,
                    authoritative);
            }

            return HasToReturn.canContinue;
        }

        private void CreateFragment(
            Vector3 position,
            Vector2 direction,
            int index,
            Player owner,
            GameObject weapon,
            float damage,
            bool canDealDamage)
        {
            GameObject fragment =
                new GameObject(
                    "CrystalBullet_Fragment");

            // Offset 0.06 units along its direction, so the shard starts just off the struck
            // surface.
            fragment.transform.position =
                position +
                (Vector3)direction *
                    0.06f;

            CrystalFragmentVisual visual =
                fragment
                    .AddComponent<
                        CrystalFragmentVisual>();

            visual.Initialize(
                direction,
                index,
                owner,
                weapon,
                damage,
                canDealDamage);
        }
    }

    /// <summary>
    /// Lives on a standalone object that destroys itself after Lifetime. Initialize must be called
    /// right after AddComponent, because Update does nothing until the LineRenderer exists.
    /// </summary>
    public class CrystalFragmentVisual :
        MonoBehaviour
    {
        private Vector2 direction;

        private LineRenderer line;

        private Material fragmentMaterial;

        private Player owner;

        private GameObject weapon;

        private float damage;

        private bool canDealDamage;

        /// <summary>
        /// Set once the shard hits a player or a solid non-player collider. After that the shard
        /// keeps animating but never sweeps again.
        /// </summary>
        private bool hasHit;

        private const float Lifetime = 0.22f;

        private const float Range = 1.5f;

        private float age;

        private Vector3 startPosition;

        private Vector3 previousTip;

        public void Initialize(
            Vector2 fragmentDirection,
            int index,
            Player fragmentOwner,
            GameObject sourceWeapon,
            float fragmentDamage,
            bool authoritative)
        {
            direction =
                fragmentDirection.normalized;

            owner = fragmentOwner;

            weapon = sourceWeapon;

            damage = fragmentDamage;

            canDealDamage = authoritative;

            startPosition =
                transform.position;

            previousTip =
                startPosition;

            // Both endpoints start at the spawn point, so the line has zero length until the first
            // Update.
            line =
                gameObject
                    .AddComponent<
                        LineRenderer>();

            Shader shader =
                Shader.Find(
                    "Sprites/Default");

            // Creates a per-shard material instance, which OnDestroy releases. If the shader is
            // missing, the line keeps its default material.
            if (shader != null)
            {
                fragmentMaterial =
                    new Material(shader);

                line.material =
                    fragmentMaterial;
            }

            line.useWorldSpace = true;

            line.positionCount = 2;

            line.startWidth = 0.1f;

            line.endWidth = 0.025f;

            line.numCapVertices = 4;

            line.sortingOrder = 100;

            Color[] colors =
            {
                new Color(
                    0.3f,
                    1f,
                    1f),

                new Color(
                    0.6f,
                    0.6f,
                    1f),

                new Color(
                    1f,
                    0.4f,
                    1f)
            };

            // Index modulo 3 picks one of three tints. The tint sits at position 0, the rear end,
            // and the line shades to white toward the tip.
            Color color =
                colors[index % colors.Length];

            line.startColor = color;

            line.endColor = Color.white;

            line.SetPosition(
                0,
                startPosition);

            line.SetPosition(
                1,
                startPosition);
        }

        private void Update()
        {
            if (line == null)
            {
                return;
            }

            // Progress runs from 0 to 1 over 0.22 seconds and moves the tip linearly out to 1.5
            // units.
            age += TimeHandler.deltaTime;

            float progress =
                Mathf.Clamp01(
                    age / Lifetime);

            Vector3 tip =
                startPosition +
                (Vector3)direction *
                (progress * Range);

            // Sweeps only the distance the tip covered since the last frame, so no stretch of the
            // path is skipped or tested twice.
            if (canDealDamage &&
                !hasHit)
            {
                CheckFragmentCollision(
                    previousTip,
                    tip);
            }

            previousTip = tip;

            // The tail sits 65% of the way to the tip, so the visible streak is the front 35% of
            // the travelled path. At progress 0.5 the tip is 0.75 units out and the tail 0.4875.
            Vector3 tail =
                Vector3.Lerp(
                    startPosition,
                    tip,
                    0.65f);

            line.SetPosition(
                0,
                tail);

            line.SetPosition(
                1,
                tip);

            // Both ends fade together from opaque to transparent over the lifetime. Only alpha is
            // rewritten, so each end keeps its hue.
            float alpha =
                1f - progress;

            Color start =
                line.startColor;

            start.a = alpha;

            line.startColor = start;

            Color end =
                line.endColor;

            end.a = alpha;

            line.endColor = end;

            // Destroyed on the frame age reaches Lifetime, after drawing the fully extended, fully
            // transparent shard.
            if (age >= Lifetime)
            {
                Destroy(gameObject);
            }
        }

        private void CheckFragmentCollision(
            Vector3 from,
            Vector3 to)
        {
            // Returns before any raycast when the owner or weapon is missing or the damage is not
            // positive.
            if (owner == null ||
                weapon == null ||
                damage <= 0f)
            {
                return;
            }

            Vector2 delta =
                to - from;

            float distance =
                delta.magnitude;

            // A tip that did not move, such as on a zero deltaTime frame, leaves nothing to sweep.
            if (distance < 0.0001f)
            {
                return;
            }

            RaycastHit2D[] hits =
                Physics2D.RaycastAll(
                    from,
                    delta.normalized,
                    distance);

            // Sorted nearest first, so the loop acts on the first qualifying collider along the
            // segment.
            Array.Sort(
                hits,
                (a, b) =>
                    a.distance.CompareTo(
                        b.distance));

            foreach (RaycastHit2D hit in hits)
            {
                if (hit.collider == null)
                {
                    continue;
                }

                // Trigger colliders and the owner's own colliders are passed through.
                if (hit.collider.isTrigger)
                {
                    continue;
                }

                Player player =
                    hit.collider
                        .GetComponentInParent<
                            Player>();

                if (player == owner)
                {
                    continue;
                }

                // Any solid collider without a Player parent blocks the shard: it stops there and
                // deals no damage.
                if (player == null)
                {
                    hasHit = true;

                    return;
                }

                // Dead players and players without a HealthHandler are passed through rather than
                // blocking.
                if (player.data == null ||
                    player.data.dead)
                {
                    continue;
                }

                HealthHandler health =
                    player.GetComponent<
                        HealthHandler>();

                if (health == null)
                {
                    continue;
                }

                // The force vector points along the shard's flight, and its length equals the
                // shard damage.
                Vector2 force =
                    direction.normalized *
                    damage;

                health.CallTakeDamage(
                    force,
                    hit.point,
                    weapon,
                    owner,
                    true);

                // Each shard can damage at most one player.
                hasHit = true;

                break;
            }
        }

        private void OnDestroy()
        {
            // Frees the material instance created in Initialize.
            if (fragmentMaterial != null)
            {
                Destroy(fragmentMaterial);
            }
        }
    }
}
