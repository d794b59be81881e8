/*
 * Holds a projectile invisible, unable to collide and motionless for a short delay, then restores
 * its renderers and collision to their recorded states, re-enables its movement and removes
 * itself. StormbowArrowRain uses it to stagger arrows that were placed at the same moment.
 */
using UnityEngine;

namespace TerrariaCards.Projectiles
{
    public class StormbowDelayedLaunch : MonoBehaviour
    {
        private MoveTransform movement;
        private Renderer[] renderers;
        private bool[] originalRendererStates;
        private RayCastTrail collision;
        private bool originalCollisionState;
        private float remaining;
        private bool waiting;

        public void Begin(MoveTransform assignedMovement, float delaySeconds)
        {
            // A call made while a delay is already running is ignored, so the first recorded
            // states are not overwritten by hidden ones.
            if (assignedMovement == null || waiting || delaySeconds <= 0f)
            {
                return;
            }

            movement = assignedMovement;
            remaining = delaySeconds;
            renderers = GetComponentsInChildren<Renderer>(true);
            originalRendererStates = new bool[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] == null)
                {
                    continue;
                }
                originalRendererStates[i] = renderers[i].enabled;
                renderers[i].enabled = false;
            }

            collision = GetComponent<RayCastTrail>();
            if (collision != null)
            {
                originalCollisionState = collision.enabled;
                collision.enabled = false;
            }

            movement.enabled = false;
            waiting = true;
        }

        private void Update()
        {
            if (!waiting)
            {
                return;
            }

            // Counts down with the game's TimeHandler delta rather than Unity's frame delta.
            remaining -= TimeHandler.deltaTime;
            if (remaining > 0f)
            {
                return;
            }

            waiting = false;
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i] != null)
                {
                    renderers[i].enabled = originalRendererStates[i];
                }
            }
            if (collision != null)
            {
                collision.enabled = originalCollisionState;
            }
            if (movement != null)
            {
                movement.enabled = true;
            }
            // Only this component is removed; the projectile itself stays alive.
            Destroy(this);
        }
    }
}
