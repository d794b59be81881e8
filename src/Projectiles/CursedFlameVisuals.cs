/*
 * Builds a green flame effect that follows the GameObject this component sits on. Awake generates
 * a soft flame-shaped texture in code, wraps it in a material, and attaches a looping particle
 * system to a separate, unparented emitter object. Because the emitter is not a child, Update
 * re-places it at the owner's position every frame, and OnDestroy must destroy the emitter,
 * material and texture explicitly. If the sprite shader cannot be found, Awake gives up and the
 * effect stays inert.
 */
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.Rendering;

namespace TerrariaCards.Projectiles
{
    public class CursedFlameVisuals : MonoBehaviour
    {
        private static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("TerrariaCards.CursedFlames");
        private GameObject fireObject;
        private ParticleSystem fireParticles;
        private Material fireMaterial;
        private Texture2D fireTexture;

        private void Awake()
        {
            // The emitter is deliberately left unparented; only Update keeps it on the owner, and
            // only OnDestroy removes it.
            fireObject = new GameObject("TerrariaCards_CursedFire");
            fireObject.transform.position = GetEmitterPosition();

            fireTexture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            fireTexture.wrapMode = TextureWrapMode.Clamp;
            fireTexture.filterMode = FilterMode.Bilinear;

            // Each pixel is white, and alpha alone carves out a tapering, slightly wavy tongue
            // shape. Example at u=0.5, v=0.5: halfWidth is 0.225 and center is about 0.573, so
            // distance is about 0.073. Then (0.225-0.073)/0.12 clamps to 1, and the end fade
            // min(4,3) gives 1, so the pixel is fully opaque.
            for (int y = 0; y < 32; y++)
            {
                for (int x = 0; x < 32; x++)
                {
                    float u = x / 31f;
                    float v = y / 31f;
                    float halfWidth = Mathf.Lerp(0.42f, 0.03f, v);
                    float center = 0.5f + Mathf.Sin(v * 4f) * 0.08f;
                    float distance = Mathf.Abs(u - center);
                    float alpha = Mathf.Clamp01((halfWidth - distance) / 0.12f);
                    // Fades both ends of the tongue: the factor reaches 1 at v=0.125 and drops
                    // back below 1 after v≈0.83, so rows y=0 and y=31 are fully transparent.
                    alpha *= Mathf.SmoothStep(0f, 1f, Mathf.Min(v * 8f, (1f - v) * 6f));
                    fireTexture.SetPixel(x, y, new Color(1f, 1f, 1f, alpha));
                }
            }
            // Pixel writes only reach the GPU after Apply.
            fireTexture.Apply();

            Shader flameShader = Shader.Find("Sprites/Default");
            // On this path the texture has already been created; it is still released in
            // OnDestroy, and the null fireObject makes Update a no-op.
            if (flameShader == null)
            {
                Log.LogError("Sprites/Default shader was not found!");
                Destroy(fireObject);
                fireObject = null;
                return;
            }

            fireMaterial = new Material(flameShader);
            fireMaterial.mainTexture = fireTexture;
            fireMaterial.color = Color.white;

            fireParticles = fireObject.AddComponent<ParticleSystem>();
            // A freshly added ParticleSystem begins playing by default, and Unity rejects changing
            // main.duration while it plays, so it is stopped and cleared before ConfigureParticles
            // runs.
            fireParticles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            ConfigureParticles();
            ConfigureRenderer();
            fireParticles.Play();
        }

        private Vector3 GetEmitterPosition()
        {
            // The height is offset slightly above the owner's origin, and z is pinned to -5
            // whatever the owner's z is.
            return new Vector3(transform.position.x, transform.position.y + 0.05f, -5f);
        }

        private void ConfigureParticles()
        {
            var main = fireParticles.main;
            main.playOnAwake = false;
            main.loop = true;
            main.duration = 1f;
            // Particles get no launch speed, so all of their motion comes from the
            // velocity-over-lifetime module below.
            main.startSpeed = 0f;
            main.startSize = new ParticleSystem.MinMaxCurve(0.25f, 0.4f);
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.55f, 0.95f);
            main.startColor = new ParticleSystem.MinMaxGradient(
                new Color(0.45f, 1f, 0.05f, 1f),
                new Color(0.10f, 0.95f, 0.20f, 1f)
            );
            main.maxParticles = 35;
            // World simulation space leaves already-emitted particles behind as the emitter
            // follows the owner, which produces a trail.
            main.simulationSpace = ParticleSystemSimulationSpace.World;

            var size = fireParticles.sizeOverLifetime;
            size.enabled = true;
            AnimationCurve sizeCurve = new AnimationCurve(
                new Keyframe(0f, 0.45f),
                new Keyframe(0.2f, 1f),
                new Keyframe(0.6f, 0.8f),
                new Keyframe(1f, 0f)
            );
            // The curve multiplies startSize, so a 0.4 particle peaks at 0.4 a fifth of the way
            // through its life and shrinks to nothing by the end.
            size.size = new ParticleSystem.MinMaxCurve(1f, sizeCurve);

            var emission = fireParticles.emission;
            emission.enabled = true;
            emission.rateOverTime = 25f;

            var shape = fireParticles.shape;
            shape.enabled = true;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(2f, 1.2f, 0f);

            var velocity = fireParticles.velocityOverLifetime;
            velocity.enabled = true;
            velocity.space = ParticleSystemSimulationSpace.World;
            velocity.x = new ParticleSystem.MinMaxCurve(-1.5f, 1.5f);
            velocity.y = new ParticleSystem.MinMaxCurve(2.5f, 3.5f);
            // All three axes must share the two-constant mode, or the module is not applied.
            velocity.z = new ParticleSystem.MinMaxCurve(0f, 0f);

            var colorOverLifetime = fireParticles.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient fireGradient = new Gradient();
            fireGradient.SetKeys(
                new[]
                {
                    new GradientColorKey(new Color(0.9f, 1f, 0.5f), 0f),
                    new GradientColorKey(new Color(0.3f, 1f, 0.2f), 0.4f),
                    new GradientColorKey(new Color(0.05f, 0.5f, 0.1f), 1f)
                },
                new[]
                {
                    new GradientAlphaKey(0.65f, 0f),
                    new GradientAlphaKey(0.9f, 0.2f),
                    new GradientAlphaKey(0.6f, 0.6f),
                    new GradientAlphaKey(0f, 1f)
                }
            );
            colorOverLifetime.color = new ParticleSystem.MinMaxGradient(fireGradient);
        }

        private void ConfigureRenderer()
        {
            ParticleSystemRenderer renderer = fireParticles.GetComponent<ParticleSystemRenderer>();
            renderer.sharedMaterial = fireMaterial;
            renderer.renderMode = ParticleSystemRenderMode.Billboard;

            // Sorting is copied from the first SpriteRenderer under the owner and raised by 100,
            // so the flames draw in front of it on the same layer.
            SpriteRenderer playerRenderer = GetComponentInChildren<SpriteRenderer>();
            if (playerRenderer != null)
            {
                renderer.sortingLayerID = playerRenderer.sortingLayerID;
                renderer.sortingOrder = playerRenderer.sortingOrder + 100;
            }
            else
            {
                renderer.sortingOrder = 1000;
            }
        }

        private void Update()
        {
            // This guard also covers the shader-missing case from Awake, where fireObject was set
            // to null.
            if (fireObject == null || fireParticles == null)
            {
                return;
            }

            fireObject.transform.position = GetEmitterPosition();
        }

        private void OnDestroy()
        {
            // This component owns all three objects, and none of them is destroyed automatically
            // along with it.
            if (fireObject != null)
            {
                Destroy(fireObject);
            }

            if (fireMaterial != null)
            {
                Destroy(fireMaterial);
            }

            if (fireTexture != null)
            {
                Destroy(fireTexture);
            }
        }
    }
}
