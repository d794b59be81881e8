/*
 * Turns the shots of one gun into arrows that fall from above onto an aim point, and keeps that
 * placement the same for every client in a Photon room. Initialize hooks the gun's projectile
 * event. For each projectile, the owning client (or any client when offline) picks a target,
 * places and launches the arrow, and broadcasts the target under its view ID. Other clients either
 * apply a target that arrived earlier (pendingTargets) or hide and freeze the bullet until the
 * target arrives (waitingProjectiles). Spawn offsets and launch stagger come only from the
 * projectile ID, so every client derives the same values from the same target.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace TerrariaCards.Projectiles
{
    public class StormbowArrowRain : MonoBehaviour, IOnEventCallback
    {
        /// <summary>
        /// A target that arrived before its bullet existed on this client; receivedAt lets
        /// PruneOldEntries drop it after PendingLifetime.
        /// </summary>
        private struct TargetMessage
        {
            public Vector3 position;
            public float receivedAt;
        }

        /// <summary>
        /// A remote bullet that arrived before its target; it holds the renderer and collision
        /// states that OnEvent restores.
        /// </summary>
        private class WaitingArrow
        {
            public GameObject bullet;
            public MoveTransform movement;
            public Renderer[] renderers;
            public bool[] rendererStates;
            public RayCastTrail collision;
            public bool collisionEnabled;
            public float beganAt;
        }

        /// <summary>
        /// Both the sender in ConvertProjectileToArrow and the filter in OnEvent use this code.
        /// </summary>
        private const byte ArrowTargetEventCode = 176;
        private const float ControllerAimDistance = 12f;
        private const float SpawnHeight = 8f;
        private const float SpawnHeightVariation = 2f;
        private const float HorizontalSpread = 3.5f;
        private const float ArrowStaggerSeconds = 0.06f;
        private const float MinimumArrowSpeed = 18f;
        private const float PendingLifetime = 5f;

        private Gun gun;
        private bool subscribed;
        private readonly Dictionary<int, TargetMessage> pendingTargets = new Dictionary<int, TargetMessage>();
        private readonly Dictionary<int, WaitingArrow> waitingProjectiles = new Dictionary<int, WaitingArrow>();

        private void OnEnable()
        {
            PhotonNetwork.AddCallbackTarget(this);
        }

        private void OnDisable()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }

        public void Initialize(Gun assignedGun)
        {
            if (assignedGun == null)
            {
                return;
            }

            // Calling this again with the same gun does nothing, so the handler is never attached
            // twice; a different gun is detached from first.
            if (subscribed && gun == assignedGun)
            {
                return;
            }

            Unsubscribe();
            gun = assignedGun;
            gun.ShootPojectileAction += ConvertProjectileToArrow;
            subscribed = true;
        }

        private bool IsLocalOwner()
        {
            return gun != null
                   && gun.player != null
                   && gun.player.data != null
                   && gun.player.data.view != null
                   && gun.player.data.view.IsMine;
        }

        private Vector3 GetTargetPoint(Vector3 muzzle)
        {
            // Fallback aim is 12 units along the muzzle's facing in the 2D plane. For example, a
            // forward of (0,1,0) at muzzle (2,0,0) gives (2,12,0). A facing that is nearly along z
            // falls back to the right.
            Vector3 fallbackDirection = gun.shootPosition != null ? gun.shootPosition.forward : gun.transform.up;
            fallbackDirection.z = 0f;
            if (fallbackDirection.sqrMagnitude < 0.001f)
            {
                fallbackDirection = Vector3.right;
            }
            fallbackDirection.Normalize();

            Vector3 fallbackTarget = muzzle + fallbackDirection * ControllerAimDistance;
            fallbackTarget.z = muzzle.z;

            Player owner = gun.player;
            if (owner == null
                || owner.data == null
                || owner.data.view == null
                || !owner.data.view.IsMine
                || MainCam.instance == null
                || MainCam.instance.cam == null)
            {
                return fallbackTarget;
            }

            // Only the local owner using non-controller input aims at the mouse; controller users
            // and remote views use the facing-based target.
            GeneralInput input = owner.GetComponent<GeneralInput>();
            if (input == null || input.inputType == GeneralInput.InputType.Controller)
            {
                return fallbackTarget;
            }

            Vector3 mouseTarget = MainCam.instance.cam.ScreenToWorldPoint(Input.mousePosition);
            mouseTarget.z = muzzle.z;
            return mouseTarget;
        }

        private void ConvertProjectileToArrow(GameObject bullet)
        {
            if (bullet == null || gun == null)
            {
                return;
            }

            MoveTransform movement = bullet.GetComponent<MoveTransform>();
            if (movement == null)
            {
                return;
            }

            PhotonView bulletView = bullet.GetComponent<PhotonView>();
            // Without a PhotonView the instance ID serves as the key; that key is never sent over
            // the network.
            int projectileId = bulletView != null ? bulletView.ViewID : bullet.GetInstanceID();
            bool networked = PhotonNetwork.InRoom && !PhotonNetwork.OfflineMode;

            // Offline, every client runs this branch. In a room, only the owner decides the target
            // and broadcasts it to the others.
            if (!networked || IsLocalOwner())
            {
                Vector3 muzzle = gun.shootPosition != null ? gun.shootPosition.position : gun.transform.position;
                Vector3 targetPoint = GetTargetPoint(muzzle);
                ApplyArrowPlacement(bullet, movement, projectileId, targetPoint);
                StartStaggeredLaunch(bullet, movement, projectileId);

                if (networked && bulletView != null)
                {
                    // The payload layout (int id, float x, float y) must match the type checks in
                    // OnEvent.
                    object[] payload = new object[] { bulletView.ViewID, targetPoint.x, targetPoint.y };
                    PhotonNetwork.RaiseEvent(
                        ArrowTargetEventCode,
                        payload,
                        new RaiseEventOptions { Receivers = ReceiverGroup.Others },
                        SendOptions.SendReliable
                    );
                }
            }
            else if (bulletView != null && pendingTargets.TryGetValue(bulletView.ViewID, out TargetMessage message))
            {
                pendingTargets.Remove(bulletView.ViewID);
                ApplyArrowPlacement(bullet, movement, bulletView.ViewID, message.position);
                StartStaggeredLaunch(bullet, movement, bulletView.ViewID);
            }
            else if (bulletView != null)
            {
                // No target yet: the bullet is hidden, stopped and made unable to collide, and its
                // prior states are recorded so OnEvent can restore them.
                WaitingArrow waiting = new WaitingArrow();
                waiting.bullet = bullet;
                waiting.movement = movement;
                waiting.beganAt = Time.realtimeSinceStartup;
                waiting.renderers = bullet.GetComponentsInChildren<Renderer>(true);
                waiting.rendererStates = new bool[waiting.renderers.Length];
                for (int i = 0; i < waiting.renderers.Length; i++)
                {
                    waiting.rendererStates[i] = waiting.renderers[i].enabled;
                    waiting.renderers[i].enabled = false;
                }
                waiting.collision = bullet.GetComponent<RayCastTrail>();
                if (waiting.collision != null)
                {
                    waiting.collisionEnabled = waiting.collision.enabled;
                    waiting.collision.enabled = false;
                }
                movement.DontRunStart = true;
                movement.velocity = Vector3.zero;
                movement.enabled = false;
                waitingProjectiles[bulletView.ViewID] = waiting;
            }

            // The waiting branch does not go through ApplyArrowPlacement, so the visuals are also
            // attached here; the existence check prevents adding them twice.
            if (bullet.GetComponent<StormbowArrowVisuals>() == null)
            {
                bullet.AddComponent<StormbowArrowVisuals>();
            }
        }

        private static void ApplyArrowPlacement(GameObject bullet, MoveTransform movement, int projectileId, Vector3 targetPoint)
        {
            // An integer mix of the ID, wrapping on overflow, lets every client derive the same
            // offsets without sending them. The horizontal unit maps hash%10000 onto 0..1, so 0
            // gives -3.5 and 9999 gives +3.5. The height ranges from 8 to 10 above the target.
            int hash = unchecked(projectileId * -1640531535 + 1013904223);
            float horizontalUnit = ((uint)hash % 10000u) / 9999f;
            float horizontalOffset = Mathf.Lerp(-HorizontalSpread, HorizontalSpread, horizontalUnit);
            float verticalUnit = ((uint)(hash * 1664525 + 1013904223) % 10000u) / 9999f;
            float heightOffset = SpawnHeight + verticalUnit * SpawnHeightVariation;

            Vector3 spawn = targetPoint + new Vector3(horizontalOffset, heightOffset, 0f);
            // The bullet keeps its own depth; only x and y come from the target.
            spawn.z = bullet.transform.position.z;
            bullet.transform.position = spawn;

            Vector3 direction = targetPoint - spawn;
            direction.z = 0f;
            if (direction.sqrMagnitude < 0.001f)
            {
                direction = Vector3.down;
            }
            direction.Normalize();

            // The arrow keeps its original speed if that is faster, and never flies slower than
            // 18.
            float speed = Mathf.Max(MinimumArrowSpeed, movement.velocity.magnitude);
            movement.DontRunStart = true;
            // Forces are cleared so the arrow travels in a straight line from the spawn point to
            // the target.
            movement.localForce = Vector3.zero;
            movement.worldForce = Vector3.zero;
            movement.velocity = direction * speed;
            // Points the forward axis along the flight direction, with world forward used as the
            // up hint.
            bullet.transform.rotation = Quaternion.LookRotation(direction, Vector3.forward);
            movement.enabled = true;

            if (bullet.GetComponent<StormbowArrowVisuals>() == null)
            {
                bullet.AddComponent<StormbowArrowVisuals>();
            }
        }

        private static void StartStaggeredLaunch(GameObject bullet, MoveTransform movement, int projectileId)
        {
            // The ID modulo 3 selects a delay of 0, 0.06 or 0.12 seconds; for example, ID 1001
            // gives 2, so 0.12 s. The uint cast keeps negative instance IDs in the 0..2 range.
            float delay = ((uint)projectileId % 3u) * ArrowStaggerSeconds;
            if (delay <= 0f)
            {
                return;
            }

            StormbowDelayedLaunch launch = bullet.GetComponent<StormbowDelayedLaunch>();
            if (launch == null)
            {
                launch = bullet.AddComponent<StormbowDelayedLaunch>();
            }
            launch.Begin(movement, delay);
        }

        public void OnEvent(EventData photonEvent)
        {
            // The owning client ignores the event, because it placed its own arrows in
            // ConvertProjectileToArrow.
            if (photonEvent.Code != ArrowTargetEventCode
                || gun == null
                || gun.player == null
                || gun.player.data == null
                || gun.player.data.view == null
                || gun.player.data.view.IsMine)
            {
                return;
            }

            // Only the actor that owns this gun's player may set targets for it.
            if (photonEvent.Sender != gun.player.data.view.OwnerActorNr)
            {
                return;
            }

            object[] data = photonEvent.CustomData as object[];
            if (data == null || data.Length != 3 || !(data[0] is int) || !(data[1] is float) || !(data[2] is float))
            {
                return;
            }

            int projectileId = (int)data[0];
            float x = (float)data[1];
            float y = (float)data[2];
            if (projectileId <= 0 || float.IsNaN(x) || float.IsInfinity(x) || float.IsNaN(y) || float.IsInfinity(y))
            {
                return;
            }

            PhotonView projectileView = PhotonView.Find(projectileId);
            // A view that cannot be found is allowed, because the bullet may not exist yet; an
            // existing view must belong to the sender.
            if (projectileView != null && projectileView.OwnerActorNr != photonEvent.Sender)
            {
                return;
            }

            Vector3 target = new Vector3(x, y, 0f);
            if (waitingProjectiles.TryGetValue(projectileId, out WaitingArrow waiting))
            {
                waitingProjectiles.Remove(projectileId);
                if (waiting != null && waiting.bullet != null && waiting.movement != null)
                {
                    target.z = waiting.bullet.transform.position.z;
                    ApplyArrowPlacement(waiting.bullet, waiting.movement, projectileId, target);

                    // Visibility and collision must be restored before StartStaggeredLaunch,
                    // because Begin records the current states and would otherwise keep the arrow
                    // hidden permanently.
                    for (int i = 0; i < waiting.renderers.Length; i++)
                    {
                        if (waiting.renderers[i] != null)
                        {
                            waiting.renderers[i].enabled = waiting.rendererStates[i];
                        }
                    }
                    if (waiting.collision != null)
                    {
                        waiting.collision.enabled = waiting.collisionEnabled;
                    }

                    StartStaggeredLaunch(waiting.bullet, waiting.movement, projectileId);
                }
            }
            else
            {
                pendingTargets[projectileId] = new TargetMessage
                {
                    position = target,
                    receivedAt = Time.realtimeSinceStartup,
                };
            }

            // Pruning only runs once either map grows past 64 entries.
            if (pendingTargets.Count > 64 || waitingProjectiles.Count > 64)
            {
                PruneOldEntries();
            }
        }

        private void PruneOldEntries()
        {
            float now = Time.realtimeSinceStartup;
            List<int> staleKeys = new List<int>();
            foreach (KeyValuePair<int, TargetMessage> pair in pendingTargets)
            {
                if (now - pair.Value.receivedAt > PendingLifetime)
                {
                    staleKeys.Add(pair.Key);
                }
            }
            foreach (int key in staleKeys)
            {
                pendingTargets.Remove(key);
            }

            staleKeys.Clear();
            foreach (KeyValuePair<int, WaitingArrow> pair in waitingProjectiles)
            {
                // Waiting arrows have no timeout and are removed only after their bullet has been
                // destroyed.
                if (pair.Value == null || pair.Value.bullet == null)
                {
                    staleKeys.Add(pair.Key);
                }
            }
            foreach (int key in staleKeys)
            {
                waitingProjectiles.Remove(key);
            }
        }

        private void Unsubscribe()
        {
            if (subscribed && gun != null)
            {
                gun.ShootPojectileAction -= ConvertProjectileToArrow;
            }
            // The flag is cleared even when the gun is already gone.
            subscribed = false;
        }

        private void OnDestroy()
        {
            // The Photon callback is removed in OnDisable, which Unity runs before OnDestroy.
            Unsubscribe();
            pendingTargets.Clear();
            waitingProjectiles.Clear();
        }
    }
}
