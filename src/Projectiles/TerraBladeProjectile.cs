using UnityEngine;

namespace TerrariaCards.Projectiles
{
    /// <summary>
    /// Teal-green Terra Blade beam that rides every shot: a glow and a trail that follow the
    /// projectile, built lazily on the first frame. It deals no damage of its own.
    /// </summary>
    public class TerraBladeProjectile : MonoBehaviour
    {
        private static readonly Color BeamColor = new Color(0.1f, 1f, 0.35f);

        private static GameObject prefab;

        /// <summary>
        /// Sprite and material are shared by every beam, so they are made once and never freed here.
        /// </summary>
        private static Sprite sharedGlowSprite;
        private static Material sharedMaterial;

        private ProjectileHit projectile;
        private GameObject effectObject;

        /// <summary>
        /// The template is made once and kept across scene loads; the gun copies it onto each bullet.
        /// </summary>
        public static GameObject CreatePrefab()
        {
            if (prefab != null) return prefab;

            prefab = new GameObject("TerrariaCards_TerraBladeProjectile");
            prefab.AddComponent<TerraBladeProjectile>();
            UnityEngine.Object.DontDestroyOnLoad(prefab);
            return prefab;
        }

        private void LateUpdate()
        {
            if (projectile == null)
                projectile = GetComponentInParent<ProjectileHit>();

            // The template itself rides no projectile, so it never draws.
            if (projectile == null)
                return;

            if (effectObject == null)
                CreateVisuals();

            if (effectObject == null)
                return;

            Vector3 effectPosition = projectile.transform.position;
            effectPosition.z = -5f;
            effectObject.transform.position = effectPosition;
        }

        private static void EnsureSharedAssets()
        {
            if (sharedGlowSprite == null)
            {
                Texture2D texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
                texture.wrapMode = TextureWrapMode.Clamp;
                texture.filterMode = FilterMode.Bilinear;

                for (int y = 0; y < 32; y++)
                {
                    for (int x = 0; x < 32; x++)
                    {
                        float normalizedX = (x + 0.5f - 16f) / 16f;
                        float normalizedY = (y + 0.5f - 16f) / 16f;
                        float distance = Mathf.Sqrt(normalizedX * normalizedX + normalizedY * normalizedY);
                        float alpha = Mathf.Pow(Mathf.Clamp01(1f - distance), 1.5f);
                        texture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                    }
                }
                texture.Apply();

                sharedGlowSprite = Sprite.Create(texture, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 32f);
            }

            if (sharedMaterial == null)
            {
                Shader shader = Shader.Find("Sprites/Default");
                if (shader != null)
                {
                    sharedMaterial = new Material(shader);
                    sharedMaterial.mainTexture = Texture2D.whiteTexture;
                }
            }
        }

        private void CreateVisuals()
        {
            EnsureSharedAssets();
            if (sharedGlowSprite == null || sharedMaterial == null)
                return;

            // Parented so the beam is destroyed with the projectile.
            effectObject = new GameObject("TerrariaCards_TerraBladeBeam");
            effectObject.transform.SetParent(transform, false);

            SpriteRenderer glow = effectObject.AddComponent<SpriteRenderer>();
            glow.sprite = sharedGlowSprite;
            Color glowColor = BeamColor;
            glowColor.a = 0.85f;
            glow.color = glowColor;
            glow.sortingOrder = 1001;
            effectObject.transform.localScale = Vector3.one * 1.1f;

            TrailRenderer trail = effectObject.AddComponent<TrailRenderer>();
            trail.sharedMaterial = sharedMaterial;
            trail.time = 0.22f;
            trail.startWidth = 0.45f;
            trail.endWidth = 0.02f;
            trail.minVertexDistance = 0.035f;
            trail.numCapVertices = 3;
            trail.alignment = LineAlignment.View;
            trail.textureMode = LineTextureMode.Stretch;
            trail.sortingOrder = 1000;
            trail.autodestruct = false;
            trail.emitting = true;

            Gradient gradient = new Gradient();
            gradient.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(0.6f, 1f, 0.7f), 0f),
                    new GradientColorKey(BeamColor, 0.4f),
                    new GradientColorKey(new Color(0.02f, 0.45f, 0.3f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0.95f, 0f),
                    new GradientAlphaKey(0.6f, 0.5f),
                    new GradientAlphaKey(0f, 1f)
                });
            trail.colorGradient = gradient;

            // Clears the segment from the placement move so the beam does not streak in from the
            // origin.
            trail.Clear();
        }
    }
}
