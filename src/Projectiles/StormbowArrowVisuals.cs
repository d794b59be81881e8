/*
 * Draws a Stormbow bullet as an arrow. On each late update it finds the bullet's MoveTransform and
 * builds two child line renderers on first use. It then places them behind the bullet along its
 * velocity: a shaft from 0.7 to 0.18 units back, and a tapered head over the last 0.18. Both lines
 * hide whenever movement is off or the bullet is nearly still. The material made here is destroyed
 * with the component.
 */
using UnityEngine;

namespace TerrariaCards.Projectiles
{
    /// <summary>
    /// Gives a Stormbow bullet an arrow's look: a shaft and head drawn along its flight. It is
    /// hidden while the arrow waits to launch. Visual only.
    /// </summary>
    public class StormbowArrowVisuals : MonoBehaviour
    {
        private const float ShaftLength = 0.7f;
        private const float HeadLength = 0.18f;

        private MoveTransform movement;
        private LineRenderer shaft;
        private LineRenderer head;
        private Material arrowMaterial;

        private void LateUpdate()
        {
            if (movement == null)
                movement = GetComponent<MoveTransform>();

            if (shaft == null)
                CreateVisuals();

            Vector3 velocity = movement != null ? movement.velocity : Vector3.zero;
            // Flattened to the 2D plane so a z speed neither tilts the arrow nor counts toward
            // flying.
            velocity.z = 0f;

            // A waiting arrow is held still with its movement off, so it shows nothing.
            bool flying = movement != null && movement.enabled && velocity.sqrMagnitude > 0.01f;
            shaft.enabled = flying;
            head.enabled = flying;
            if (!flying)
                return;

            Vector3 direction = velocity.normalized;
            Vector3 tip = transform.position;
            tip.z = -5f;

            // Example: moving right from a tip at x 0, the shaft spans x -0.7 to -0.18 and the
            // head spans x -0.18 to 0.
            shaft.SetPosition(0, tip - direction * ShaftLength);
            shaft.SetPosition(1, tip - direction * HeadLength);
            head.SetPosition(0, tip - direction * HeadLength);
            head.SetPosition(1, tip);
        }

        private void CreateVisuals()
        {
            Shader shader = Shader.Find("Sprites/Default");
            // Without the Sprites/Default shader the material stays null and the lines are given
            // no material.
            if (shader != null)
                arrowMaterial = new Material(shader);

            shaft = CreateLine("Stormbow_ArrowShaft", 0.05f, 0.05f, new Color(0.4f, 0.7f, 1f, 0.4f), new Color(0.75f, 0.9f, 1f));
            head = CreateLine("Stormbow_ArrowHead", 0.16f, 0.01f, new Color(0.55f, 0.85f, 1f), Color.white);
        }

        private LineRenderer CreateLine(string objectName, float startWidth, float endWidth, Color startColor, Color endColor)
        {
            GameObject lineObject = new GameObject(objectName);
            // Parented so the arrow's look is destroyed with the bullet.
            lineObject.transform.SetParent(transform, false);

            LineRenderer line = lineObject.AddComponent<LineRenderer>();
            line.material = arrowMaterial;
            line.useWorldSpace = true;
            line.positionCount = 2;
            line.startWidth = startWidth;
            line.endWidth = endWidth;
            line.startColor = startColor;
            line.endColor = endColor;
            line.sortingOrder = 50;
            return line;
        }

        /// <summary>
        /// Each arrow makes its own material, so each frees its own here.
        /// </summary>
        private void OnDestroy()
        {
            if (arrowMaterial != null)
                Destroy(arrowMaterial);
        }
    }
}
