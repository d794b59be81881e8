/*
 * When an arrow hits, DoHitEffect puts a new object at the hit point and adds a
 * StormbowSparkleBurst to it; from then on the burst runs its own lifetime. Awake builds six child
 * LineRenderers, all at the burst's position and all sharing one material. Each Update advances
 * the burst's age by TimeHandler.deltaTime, then stretches the streaks outward and fades them.
 * Once 0.3 s have passed the burst destroys itself, and OnDestroy frees the material. Nothing here
 * touches players or damage.
 */
using UnityEngine;

namespace TerrariaCards.Projectiles
{
    /// <summary>
    /// On impact, shows a short burst of sparkles where the arrow landed. Visual only.
    /// </summary>
    public class StormbowImpactSparkles : RayHitEffect
    {
        public override HasToReturn DoHitEffect(HitInfo hit)
        {
            GameObject burst = new GameObject("Stormbow_ImpactSparkles");
            // Only x and y come from the 2D hit point; z is set to -5, the same depth the Terra
            // Blade beam uses.
            burst.transform.position = new Vector3(hit.point.x, hit.point.y, -5f);
            burst.AddComponent<StormbowSparkleBurst>();
            return HasToReturn.canContinue;
        }
    }

    /// <summary>
    /// Six short sky-blue streaks that fly out from the impact over 0.3 s, fade, and remove the
    /// burst.
    /// </summary>
    public class StormbowSparkleBurst : MonoBehaviour
    {
        private const int SparkCount = 6;
        private const float Lifetime = 0.3f;
        private const float Range = 0.9f;

        private readonly LineRenderer[] sparks = new LineRenderer[SparkCount];
        private Material sparkMaterial;
        private float age;

        private void Awake()
        {
            Shader shader = Shader.Find("Sprites/Default");
            // If the shader is not found, sparkMaterial stays null, the lines get a null material,
            // and OnDestroy skips freeing it.
            if (shader != null)
                sparkMaterial = new Material(shader);

            for (int i = 0; i < SparkCount; i++)
            {
                GameObject sparkObject = new GameObject("Stormbow_Spark_" + i);
                sparkObject.transform.SetParent(transform, false);

                LineRenderer line = sparkObject.AddComponent<LineRenderer>();
                line.material = sparkMaterial;
                line.useWorldSpace = true;
                line.positionCount = 2;
                line.startWidth = 0.06f;
                line.endWidth = 0.01f;
                line.sortingOrder = 100;
                line.startColor = new Color(0.55f, 0.85f, 1f);
                line.endColor = Color.white;
                // Both ends start at the centre, so each streak has zero length until the first
                // Update.
                line.SetPosition(0, transform.position);
                line.SetPosition(1, transform.position);
                sparks[i] = line;
            }
        }

        private void Update()
        {
            age += TimeHandler.deltaTime;
            // For example, at age 0.15 s progress is 0.5: each tip sits 0.45 from the centre, and
            // both colours have alpha 0.5.
            float progress = Mathf.Clamp01(age / Lifetime);

            for (int i = 0; i < SparkCount; i++)
            {
                // Sparks fan out evenly, with the burst turned a little so it does not look
                // axis-aligned.
                float angle = (i * 360f / SparkCount + 15f) * Mathf.Deg2Rad;
                // The angles run 15°, 75°, 135° and so on, 60° apart.
                Vector3 direction = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
                Vector3 tip = transform.position + direction * (progress * Range);

                // The streak covers only the outer 40% of the way to the tip, so it looks like it
                // is flying out rather than growing from the centre.
                sparks[i].SetPosition(0, Vector3.Lerp(transform.position, tip, 0.6f));
                sparks[i].SetPosition(1, tip);

                Color start = sparks[i].startColor;
                start.a = 1f - progress;
                sparks[i].startColor = start;

                Color end = sparks[i].endColor;
                end.a = 1f - progress;
                sparks[i].endColor = end;
            }

            // The child sparks go with the destroyed object.
            if (age >= Lifetime)
                Destroy(gameObject);
        }

        private void OnDestroy()
        {
            if (sparkMaterial != null)
                Destroy(sparkMaterial);
        }
    }
}
