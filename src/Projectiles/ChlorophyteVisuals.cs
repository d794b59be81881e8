/*
 * Draws a green glowing orb with a fading trail on top of a projectile. The glow sprite and trail
 * material are built once and shared by every instance through static fields. The first LateUpdate
 * that finds a parent ProjectileHit builds a child effect object holding two glow sprites and a
 * TrailRenderer. Every LateUpdate after that moves the effect onto the projectile with z fixed at
 * -5. If the shader lookup fails, nothing is built and the build is retried on each later frame.
 */
using UnityEngine;

namespace TerrariaCards.Projectiles
{
    public class ChlorophyteVisuals : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances and created on first need; nothing here destroys it.
        /// </summary>
        private static Sprite sharedGlowSprite;

        private static Material sharedMaterial;

        private ProjectileHit projectile;

        private GameObject effectObject;

        private SpriteRenderer glow;

        private SpriteRenderer core;

        private TrailRenderer trail;

        /// <summary>
        /// LateUpdate runs after all Update calls, so the placement uses this frame's projectile
        /// position.
        /// </summary>
        private void LateUpdate()
        {
            if (projectile == null)
            {
                projectile =
                    GetComponentInParent<ProjectileHit>();
            }

            if (projectile == null)
            {
                return;
            }

            if (effectObject == null)
            {
                CreateVisuals();
            }

            // CreateVisuals can return without building anything when a shared asset is missing.
            // This check then skips placement, and the next frame tries again.
            if (effectObject == null)
            {
                return;
            }

            Vector3 effectPosition =
                projectile.transform.position;

            // x and y follow the projectile, while z is forced to -5 every frame, overriding
            // whatever depth the parent chain would give.
            effectPosition.z = -5f;

            effectObject.transform.position =
                effectPosition;
        }

        /// <summary>
        /// Builds each shared asset only while its field is null. Repeated calls cost little, and a
        /// failed material lookup is retried on a later call.
        /// </summary>
        private static void EnsureSharedAssets()
        {
            if (sharedGlowSprite == null)
            {
                Texture2D texture =
                    new Texture2D(
                        64,
                        64,
                        TextureFormat.RGBA32,
                        false);

                texture.wrapMode =
                    TextureWrapMode.Clamp;

                texture.filterMode =
                    FilterMode.Bilinear;

                // Fills a 64x64 radial falloff. Each pixel centre is mapped into -1..1, and alpha
                // is (1 - distance)^1.5 clamped at 0. The centre pixels get about 0.97, a pixel at
                // the middle of an edge gets about 0.002, and the corners beyond radius 1 get 0.
                for (int y = 0; y < 64; y++)
                {
                    for (int x = 0; x < 64; x++)
                    {
                        float normalizedX =
                            (x + 0.5f - 32f) / 32f;

                        float normalizedY =
                            (y + 0.5f - 32f) / 32f;

                        float distance =
                            Mathf.Sqrt(
                                normalizedX * normalizedX +
                                normalizedY * normalizedY);

                        float alpha =
                            Mathf.Pow(
                                Mathf.Clamp01(
                                    1f - distance),
                                1.5f);

                        // Pixels are white, so the SpriteRenderer tint alone decides the hue.
                        texture.SetPixel(
                            x,
                            y,
                            new Color(
                                1f,
                                1f,
                                1f,
                                alpha));
                    }
                }

                texture.Apply();

                // At 64 pixels per unit the full sprite is one world unit across, before the child
                // scales below.
                sharedGlowSprite =
                    Sprite.Create(
                        texture,
                        new Rect(
                            0f,
                            0f,
                            64f,
                            64f),
                        new Vector2(0.5f, 0.5f),
                        64f);
            }

            if (sharedMaterial == null)
            {
                Shader shader =
                    Shader.Find(
                        "Sprites/Default");

                // Without the shader the material stays null, and CreateVisuals returns without
                // building anything.
                if (shader != null)
                {
                    sharedMaterial =
                        new Material(shader);

                    sharedMaterial.mainTexture =
                        Texture2D.whiteTexture;
                }
            }
        }

        private void CreateVisuals()
        {
            EnsureSharedAssets();

            if (sharedGlowSprite == null ||
                sharedMaterial == null)
            {
                return;
            }

            effectObject =
                new GameObject(
                    "TerrariaCards_ChlorophyteVisual");

            // Parenting to this object's transform means the effect is destroyed along with it.
            // The world position is assigned right after, so the local offset does not matter.
            effectObject.transform.SetParent(
                transform,
                false);

            Vector3 effectPosition =
                projectile.transform.position;

            effectPosition.z = -5f;

            effectObject.transform.position =
                effectPosition;

            GameObject glowObject =
                new GameObject(
                    "ChlorophyteGlow");

            glowObject.transform.SetParent(
                effectObject.transform,
                false);

            glow =
                glowObject
                    .AddComponent<SpriteRenderer>();

            glow.sprite =
                sharedGlowSprite;

            glow.color =
                new Color(
                    0.18f,
                    1f,
                    0.05f,
                    0.85f);

            // Sorting orders stack the trail (1000) under the glow (1001) under the core (1002).
            glow.sortingOrder =
                1001;

            // With the one-unit sprite, the halo is 0.85 units wide and the core 0.45, so the
            // brighter core sits inside the halo.
            glowObject.transform.localScale =
                Vector3.one * 0.85f;

            GameObject coreObject =
                new GameObject(
                    "ChlorophyteCore");

            coreObject.transform.SetParent(
                effectObject.transform,
                false);

            core =
                coreObject
                    .AddComponent<SpriteRenderer>();

            core.sprite =
                sharedGlowSprite;

            core.color =
                new Color(
                    0.3f,
                    1f,
                    0.05f,
                    1f);

            core.sortingOrder =
                1002;

            coreObject.transform.localScale =
                Vector3.one * 0.45f;

            // The trail sits on the effect object, so it records the positions LateUpdate assigns.
            trail =
                effectObject
                    .AddComponent<TrailRenderer>();

            trail.sharedMaterial =
                sharedMaterial;

            // Points older than 0.18 seconds vanish. The width tapers from 0.26 at the head to
            // 0.02 at the tail.
            trail.time =
                0.18f;

            trail.startWidth =
                0.26f;

            trail.endWidth =
                0.02f;

            trail.minVertexDistance =
                0.035f;

            trail.numCapVertices =
                3;

            trail.numCornerVertices =
                3;

            trail.alignment =
                LineAlignment.View;

            trail.textureMode =
                LineTextureMode.Stretch;

            trail.sortingOrder =
                1000;

            // With autodestruct off, the effect object is not destroyed when it stays still for
            // the trail time.
            trail.autodestruct =
                false;

            trail.emitting =
                true;

            Gradient gradient =
                new Gradient();

            // The head is bright green at 0.95 alpha, the middle a slightly darker green at 0.65,
            // and the tail dark green and fully transparent.
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(
                        new Color(
                            0.35f,
                            1f,
                            0.08f),
                        0f),

                    new GradientColorKey(
                        new Color(
                            0.15f,
                            0.95f,
                            0.05f),
                        0.5f),

                    new GradientColorKey(
                        new Color(
                            0.02f,
                            0.4f,
                            0.02f),
                        1f)
                },
                new[]
                {
                    new GradientAlphaKey(
                        0.95f,
                        0f),

                    new GradientAlphaKey(
                        0.65f,
                        0.5f),

                    new GradientAlphaKey(
                        0f,
                        1f)
                });

            trail.colorGradient =
                gradient;

            // Starts the trail empty, so its first point is the position just assigned.
            trail.Clear();
        }
    }
}
