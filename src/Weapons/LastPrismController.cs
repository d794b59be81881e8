/*
 * Runs a held, charging multi-beam laser on a character. While the owner holds fire during a
 * battle, charge builds for up to 3 seconds and six coloured beams fan out from the gun, then
 * narrow into one white-cored line as charge rises. The beams bounce off solid non-player
 * colliders and, on the owning client only, deal timed damage, knockback, slow, poison and stun to
 * players they cross. Update drives everything: it decides whether to fire, builds all renderers,
 * sprites and synthesized clips once through CreateBeams, redraws through UpdateBeams and runs
 * damage ticks through DetectLaserTargets. The owner sends firing state, charge, aim and origin as
 * a Photon event, and OnEvent stores it on other clients, which draw from it and go idle when
 * updates stop for 0.45 s. HideBeams resets visuals and per-press state whenever firing stops, and
 * OnDestroy frees the assets created in code.
 */
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using ExitGames.Client.Photon;
using TerrariaCards.Audio;

namespace TerrariaCards.Weapons
{
    /// <summary>
    /// Expects GeneralInput, CharacterData and WeaponHandler on the same object (cached in Awake),
    /// and a Player component for dealing damage. Photon delivers raised events to OnEvent only
    /// while the callback target is registered between OnEnable and OnDisable.
    /// </summary>
    public class LastPrismController : MonoBehaviour, IOnEventCallback
    {
        /// <summary>
        /// One log source shared by every instance; it only reports whether the two embedded wav
        /// clips loaded.
        /// </summary>
        private static readonly ManualLogSource PrismLog = BepInEx.Logging.Logger.CreateLogSource("Last Prism");

        private GeneralInput input;
        private CharacterData data;
        private WeaponHandler weaponHandler;

        /// <summary>
        /// Seconds the trigger has been held, capped at MaxChargeTime; on a remote copy it mirrors
        /// the received charge. Update zeroes it whenever firing stops, so charge never carries
        /// over between presses.
        /// </summary>
        private float chargeTime = 0f;
        private const float MaxChargeTime = 3f;
        /// <summary>
        /// Total world length of a beam across all of its segments; each bounce uses up the
        /// distance travelled plus a 0.01 nudge.
        /// </summary>
        private const float BeamLength = 40f;
        /// <summary>
        /// Base seconds between damage ticks before attack-speed scaling; with a multiplier of 1
        /// this gives ten ticks a second.
        /// </summary>
        private const float DamageInterval = 0.1f;
        private float damageTimer = 0f;
        /// <summary>
        /// These timers grow on every local firing frame, and a damage tick applies slow only once
        /// slowTimer reaches 0.1 s and knockback only once knockbackTimer reaches 0.2 s, which
        /// limits how often each effect can land.
        /// </summary>
        private float slowTimer = 0f;
        private const float SlowInterval = 0.1f;
        private float knockbackTimer = 0f;
        private const float KnockbackInterval = 0.2f;
        /// <summary>
        /// Seconds after a stun before the same target can be stunned again by this beam.
        /// </summary>
        private const float StunCooldown = 0.5f;

        /// <summary>
        /// Both maps hold, per target, the Time.time at which the next stun or poison is allowed.
        /// Entries are overwritten but never removed, so they last for the component's lifetime.
        /// </summary>
        private readonly Dictionary<Player, float> stunCooldowns = new Dictionary<Player, float>();
        private readonly Dictionary<Player, float> poisonCooldowns = new Dictionary<Player, float>();

        /// <summary>
        /// One beam per sixth of the colour wheel. Beam 2 is the path that the core and outer beams
        /// copy, and a non-null beams[0] is what tells CreateBeams that everything has already been
        /// built.
        /// </summary>
        private readonly LineRenderer[] beams = new LineRenderer[6];
        /// <summary>
        /// White line drawn along beam 2 once charge passes 35 %; outerBeam is a wider rainbow glow
        /// along the same points, one sorting order below it.
        /// </summary>
        private LineRenderer coreBeam;
        private LineRenderer outerBeam;

        private AudioSource prismAudio;
        private AudioClip prismSound;
        private AudioSource surgeAudio;
        private AudioClip surgeClip;
        private AudioSource shatterAudio;
        private AudioClip shatterClip;
        private AudioSource ambienceAudio;
        private AudioClip ambienceClip;
        /// <summary>
        /// Current ambience volume, written by two methods: UpdateBeams moves it toward a
        /// charge-based target while firing, and UpdateAmbienceFade moves it toward zero otherwise.
        /// Both use MoveTowards, so the volume never jumps.
        /// </summary>
        private float ambienceFadeVolume = 0f;
        private const float AmbienceMaxVolume = 0.25f;
        private const float AmbienceFadeInSpeed = 1.5f;
        private const float AmbienceFadeOutSpeed = 2f;
        /// <summary>
        /// Random wobble state for the looping hum. UpdateMagicalResonance picks new targets when
        /// resonanceTimer runs out, and the current pitch and volume ease toward them each frame.
        /// </summary>
        private float resonanceTimer = 0f;
        private float resonancePitch = 1f;
        private float resonancePitchTarget = 1f;
        private float resonanceVolume = 1f;
        private float resonanceVolumeTarget = 1f;

        private AudioSource crystalAudio;
        private AudioClip crystalChimeClip;
        /// <summary>
        /// Countdown to the next chime and the position in the pitch table. HideBeams zeroes both,
        /// so each new press plays the first pitch on its first firing frame.
        /// </summary>
        private float crystalChimeTimer;
        private int crystalChimeIndex;
        /// <summary>
        /// Full-charge state from the previous frame. The change from false to true starts the
        /// surge, flash and shatter sound exactly once per charge.
        /// </summary>
        private bool wasFullyCharged = false;
        private float chargeSurgeTimer = 0f;
        /// <summary>
        /// The surge lasts 0.35 s, and at its peak it widens the core by up to 65 %.
        /// </summary>
        private const float ChargeSurgeDuration = 0.35f;
        private const float ChargeSurgeStrength = 0.65f;

        private GameObject muzzleGlowObject;
        private SpriteRenderer muzzleGlow;
        private Sprite muzzleGlowSprite;
        private Texture2D muzzleGlowTexture;
        /// <summary>
        /// Particles that spiral into the muzzle. Particle i also appears only once the smoothed
        /// charge passes i/18, so they switch on gradually as charge builds.
        /// </summary>
        private const int PrismParticleCount = 18;
        private readonly SpriteRenderer[] prismParticles = new SpriteRenderer[PrismParticleCount];
        private readonly Transform[] prismParticleTransforms = new Transform[PrismParticleCount];
        private readonly float[] prismParticleOffsets = new float[PrismParticleCount];
        private readonly float[] prismParticleSpeeds = new float[PrismParticleCount];
        private float prismParticleTime;
        private Material beamMaterial;
        private Material coreBeamMaterial;
        private SpriteRenderer chargeFlash;
        private Transform chargeFlashTransform;
        private SpriteRenderer shockwaveRing;
        private Transform shockwaveTransform;
        private float chargeFlashTimer = 0f;
        private const float ChargeFlashDuration = 0.4f;
        private Texture2D shockwaveTexture;
        private Sprite shockwaveSprite;

        /// <summary>
        /// One impact glow per beam at its last hit point. Its sparks are child objects, so
        /// deactivating the glow object hides them too.
        /// </summary>
        private readonly GameObject[] impactEffects = new GameObject[6];
        private readonly SpriteRenderer[] impactRenderers = new SpriteRenderer[6];
        /// <summary>
        /// SparksPerImpact is declared below this array; C# allows a constant to be used before its
        /// declaration.
        /// </summary>
        private readonly SpriteRenderer[,] impactSparks = new SpriteRenderer[6, SparksPerImpact];
        private const int SparksPerImpact = 6;
        /// <summary>
        /// Glows and sparks for reflection points: 6 beams × 10 bounces gives 60 glows and 240
        /// sparks, all built once in CreateBeams.
        /// </summary>
        private readonly SpriteRenderer[,] bounceGlows = new SpriteRenderer[6, MaxVisualBounces];
        private readonly SpriteRenderer[,,] bounceSparks = new SpriteRenderer[6, MaxVisualBounces, SparksPerBounce];
        private const int MaxVisualBounces = 10;
        private const int SparksPerBounce = 4;

        /// <summary>
        /// Custom Photon event code. BroadcastPrismState and OnEvent must use the same value and
        /// the same payload layout.
        /// </summary>
        private const byte PrismStateEventCode = 175;
        /// <summary>
        /// While firing steadily, state is sent at most once every 0.08 s; a change between firing
        /// and idle is sent at once.
        /// </summary>
        private const float NetworkSendInterval = 0.08f;
        /// <summary>
        /// A remote copy treats the owner as stopped when no update has come for 0.45 s, which is
        /// about five missed periodic sends.
        /// </summary>
        private const float NetworkStateTimeout = 0.45f;
        private bool networkIsFiring = false;
        private float networkChargeTime = 0f;
        private Vector3 networkAimDirection = Vector3.right;
        private Vector3 networkBeamOrigin = Vector3.zero;
        /// <summary>
        /// Starting far in the past means a remote copy counts as timed out until its first event
        /// arrives.
        /// </summary>
        private float networkLastUpdateTime = -100f;
        private float networkSendTimer = 0f;
        /// <summary>
        /// Firing state in the last message actually sent; any difference from the current state
        /// forces an immediate reliable send.
        /// </summary>
        private bool networkWasFiring = false;
        /// <summary>
        /// Caches the sibling components once. Update treats any missing one as "cannot fire" and
        /// hides the beam.
        /// </summary>
        private void Awake()
        {
            input = GetComponent<GeneralInput>();
            data = GetComponent<CharacterData>();
            weaponHandler = GetComponent<WeaponHandler>();
        }

        /// <summary>
        /// Registers with Photon so OnEvent receives events; OnDisable removes the registration
        /// again.
        /// </summary>
        private void OnEnable()
        {
            PhotonNetwork.AddCallbackTarget(this);
        }

        private void OnDisable()
        {
            // If the last message told others the beam was firing, a stop is sent now. Because the
            // state differs from networkWasFiring, it goes out reliably at once, so remote copies
            // do not wait for the timeout.
            if (networkWasFiring)
                BroadcastPrismState(false);

            // Update no longer runs, so the beam, its glows and its sounds are stopped here rather
            // than left frozen. Update draws them again once enabled and firing.
            HideBeams();
            if (ambienceAudio != null)
                ambienceAudio.Pause();

            PhotonNetwork.RemoveCallbackTarget(this);
        }
        /// <summary>
        /// Each frame: the ambience fade runs first because it needs no weapon references. Then
        /// come the null guard, the fire decision, the broadcast, the charge update and drawing,
        /// and finally damage ticks, which only the owner runs.
        /// </summary>
        private void Update()
        {
            UpdateAmbienceFade();

            // Without a usable gun nothing can be drawn. HideBeams null-checks every object, so it
            // also works before CreateBeams has ever run.
            if (input == null || data == null || weaponHandler == null || weaponHandler.gun == null)
            {
                HideBeams();
                return;
            }

            bool battleOngoing = GameManager.instance != null && GameManager.instance.battleOngoing;
            // True only on the client that owns the character's PhotonView. That client reads its
            // own input, charges and deals damage, while other clients replay the received network
            // state.
            bool controlsLocal = data.view != null && data.view.IsMine;

            // The timeout compares realtimeSinceStartup, the same clock OnEvent stamps with, so
            // time scaling does not stretch or shrink it.
            if (!controlsLocal && Time.realtimeSinceStartup - networkLastUpdateTime > NetworkStateTimeout)
                networkIsFiring = false;

            bool shouldFire = battleOngoing &&
                              (controlsLocal ? input.shootIsPressed : networkIsFiring) &&
                              data.isPlaying && !data.dead && !data.isSilenced;

            // Called on every owner frame, including idle ones, so the change to not firing gets
            // sent; BroadcastPrismState does its own rate limiting.
            if (controlsLocal)
                BroadcastPrismState(shouldFire);

            // Clearing charge and the damage timer means the next press starts at zero charge and
            // waits a full interval before its first tick.
            if (!shouldFire)
            {
                damageTimer = 0f;
                chargeTime = 0f;
                HideBeams();
                return;
            }

            // Local charge grows by TimeHandler.deltaTime up to 3 s. A remote copy takes the last
            // received value and does not advance between packets.
            if (controlsLocal)
                chargeTime = Mathf.Min(chargeTime + TimeHandler.deltaTime, MaxChargeTime);
            else
                chargeTime = Mathf.Clamp(networkChargeTime, 0f, MaxChargeTime);

            // CreateBeams returns at once after its first run; UpdateBeams then places every
            // renderer, glow and sound for this frame.
            CreateBeams();
            UpdateBeams();

            // Remote copies only draw. Damage is dealt solely by the owner, so each hit is applied
            // once across the room.
            if (!controlsLocal)
            {
                damageTimer = 0f;
                return;
            }

            Gun gun = weaponHandler.gun;
            // The tick rate scales with the gun's attack speed. For example, attackSpeed 0.3 with
            // attackSpeedMultiplier 1 gives 1, so the interval is 0.1 s; attackSpeed 0.15 gives 2,
            // so the interval is 0.05 s. The Max guards against division by zero, and the clamp
            // keeps the interval between 0.025 s and 0.4 s.
            float attackSpeedMultiplier = 0.3f / Mathf.Max(0.01f, gun.attackSpeed);
            attackSpeedMultiplier *= gun.attackSpeedMultiplier;
            attackSpeedMultiplier = Mathf.Clamp(attackSpeedMultiplier, 0.25f, 4f);
            float damageIntervalSeconds = DamageInterval / attackSpeedMultiplier;
            damageTimer += TimeHandler.deltaTime;
            int ticksProcessed = 0;
            slowTimer += TimeHandler.deltaTime;
            knockbackTimer += TimeHandler.deltaTime;

            // Runs as many ticks as the accrued time allows, at most four per frame. For example,
            // 0.23 s accrued with a 0.1 s interval gives two ticks and leaves 0.03 s.
            while (damageTimer >= damageIntervalSeconds && ticksProcessed < 4)
            {
                damageTimer -= damageIntervalSeconds;
                DetectLaserTargets();
                // slowTimer and knockbackTimer are reset only after a damage tick has read them.
                // DetectLaserTargets checks "timer >= interval" to decide whether this tick applies
                // slow or knockback, so resetting them on a frame without a tick would lose them.
                if (slowTimer >= SlowInterval)
                    slowTimer = 0f;
                if (knockbackTimer >= KnockbackInterval)
                    knockbackTimer = 0f;
                ticksProcessed++;
            }

            // Caps the leftover time after a long frame. For example, a 1 s hitch with a 0.1 s
            // interval runs four ticks and leaves 0.6 s, which is cut to 0.4 s, so no large burst
            // of ticks can build up.
            damageTimer = Mathf.Min(damageTimer, damageIntervalSeconds * 4f);
        }

        /// <summary>
        /// Sends this client's beam state to the others. It acts only for the owner of the view,
        /// and only while in an online room.
        /// </summary>
        private void BroadcastPrismState(bool isFiring)
        {
            if (!PhotonNetwork.InRoom || PhotonNetwork.OfflineMode ||
                data == null || data.view == null || !data.view.IsMine)
                return;

            // A change of state is always sent. Otherwise a message goes out only while firing,
            // once 0.08 s have passed, so after the stop message nothing more is sent while idle.
            bool forceSend = isFiring != networkWasFiring;
            // Uses unscaled time, so the send rate does not change with the game's time scale.
            networkSendTimer += Time.unscaledDeltaTime;
            if (!forceSend && (!isFiring || networkSendTimer < NetworkSendInterval))
                return;
            networkSendTimer = 0f;
            networkWasFiring = isFiring;

            // The aim is worked out the same way as in UpdateBeams: shootPosition.forward
            // flattened to XY. If that is nearly zero (pointing along z), gun.transform.up is
            // used, and if that is still zero, right.
            Vector3 origin = Vector3.zero;
            Vector3 aim = Vector3.right;
            if (weaponHandler != null && weaponHandler.gun != null)
            {
                Gun gun = weaponHandler.gun;
                origin = gun.shootPosition != null ? gun.shootPosition.position : gun.transform.position;
                aim = gun.shootPosition != null ? gun.shootPosition.forward : gun.transform.up;
                aim.z = 0f;
                if (aim.sqrMagnitude < 0.001f)
                {
                    aim = gun.transform.up;
                    aim.z = 0f;
                }
                if (aim.sqrMagnitude > 0.001f)
                    aim.Normalize();
                else
                    aim = Vector3.right;
            }

            // Eight entries in a fixed order: ViewID, firing flag, charge (0 when stopped), aim x
            // and y, origin x, y and z. OnEvent checks exactly this count and these types, so any
            // change here must be matched there.
            object[] content = new object[]
            {
                data.view.ViewID,
                isFiring,
                isFiring ? chargeTime : 0f,
                aim.x,
                aim.y,
                origin.x,
                origin.y,
                origin.z
            };

            // Sent only to other clients; the sender draws from its own local state.
            RaiseEventOptions options = new RaiseEventOptions { Receivers = ReceiverGroup.Others };
            // State changes and stop messages are reliable so they cannot be lost. Periodic
            // updates while firing are unreliable, because the next one replaces them anyway.
            SendOptions sendOptions = forceSend || !isFiring ? SendOptions.SendReliable : SendOptions.SendUnreliable;
            PhotonNetwork.RaiseEvent(PrismStateEventCode, content, options, sendOptions);
        }

        /// <summary>
        /// Photon calls this on every registered instance for every event. It keeps only this event
        /// code, only copies this client does not own, and only messages from the owner of this
        /// view.
        /// </summary>
        public void OnEvent(EventData photonEvent)
        {
            if (photonEvent.Code != PrismStateEventCode)
                return;

            if (data == null || data.view == null)
                return;

            if (data.view.IsMine)
                return;

            object rawContent = photonEvent.CustomData;
            // Drops payloads of the wrong shape before any cast, so the casts below cannot throw.
            if (!(rawContent is object[] content) || content.Length != 8)
                return;

            if (!(content[0] is int viewId) || !(content[1] is bool) ||
                !(content[2] is float) || !(content[3] is float) ||
                !(content[4] is float) || !(content[5] is float) ||
                !(content[6] is float) || !(content[7] is float))
                return;

            // Every controller in the room receives every event, so the ViewID picks the matching
            // character; the sender check means only that view's owner can drive its beam.
            if (data.view.ViewID != viewId || data.view.OwnerActorNr != photonEvent.Sender)
                return;

            float networkCharge = (float)content[2];
            Vector3 networkAim = new Vector3((float)content[3], (float)content[4], 0f);
            Vector3 networkOrigin = new Vector3((float)content[5], (float)content[6], (float)content[7]);
            // Rejects NaN or infinite values so they never reach transforms, renderers or the
            // stored charge.
            if (float.IsNaN(networkCharge) || float.IsInfinity(networkCharge) ||
                float.IsNaN(networkAim.x) || float.IsInfinity(networkAim.x) ||
                float.IsNaN(networkAim.y) || float.IsInfinity(networkAim.y) ||
                float.IsNaN(networkOrigin.x) || float.IsInfinity(networkOrigin.x) ||
                float.IsNaN(networkOrigin.y) || float.IsInfinity(networkOrigin.y) ||
                float.IsNaN(networkOrigin.z) || float.IsInfinity(networkOrigin.z))
                return;

            // A near-zero aim keeps the previous direction instead of normalizing a zero vector.
            if (networkAim.sqrMagnitude > 0.001f)
                networkAimDirection = networkAim.normalized;

            networkBeamOrigin = networkOrigin;
            networkChargeTime = Mathf.Clamp(networkCharge, 0f, MaxChargeTime);
            networkIsFiring = (bool)content[1];
            // Time stamp used by the stale-state timeout in Update.
            networkLastUpdateTime = Time.realtimeSinceStartup;
        }
        /// <summary>
        /// Builds every renderer, sprite, texture and clip once, on the first firing frame, as
        /// children of this object. Order matters, because later parts copy sorting layers and the
        /// glow sprite from earlier ones.
        /// </summary>
        private void CreateBeams()
        {
            // The first coloured beam marks that the whole set already exists.
            if (beams[0] != null) return;

            // One material shared by the six coloured beams and the outer beam.
            Shader shader = Shader.Find("Sprites/Default");
            beamMaterial = new Material(shader);

            for (int i = 0; i < beams.Length; i++)
            {
                GameObject beamObj = new GameObject("Last Prism Beam " + i);
                beamObj.transform.SetParent(transform);

                LineRenderer lr = beamObj.AddComponent<LineRenderer>();
                lr.material = beamMaterial;
                lr.positionCount = 2;
                lr.useWorldSpace = true;
                lr.sortingOrder = 20;
                lr.startWidth = 0.09f;
                lr.endWidth = 0.09f;

                // Hues 0, 1/6, … 5/6 spread the six beams evenly around the colour wheel at full
                // saturation and brightness.
                Color rainbowColor = Color.HSVToRGB((i / 6f), 1f, 1f);
                lr.startColor = rainbowColor;
                lr.endColor = rainbowColor;

                beams[i] = lr;
            }

            GameObject coreObj = new GameObject("LastPrism_WhiteCore");
            coreObj.transform.SetParent(transform, false);
            coreBeam = coreObj.AddComponent<LineRenderer>();
            coreBeam.sortingOrder = 10;
            // The core takes beam 2's sorting layer, so every piece built later that copies
            // coreBeam's layer ends up on that same layer.
            coreBeam.sortingLayerID = beams[2].sortingLayerID;
            coreBeam.material = beamMaterial;
            // The core's material getter hands back its own instance, so the renderQueue change
            // does not reach the shared material used by the six coloured beams. The instance is
            // kept so OnDestroy can free it.
            coreBeamMaterial = coreBeam.material;
            coreBeamMaterial.renderQueue = 3100;
            coreBeam.useWorldSpace = true;
            coreBeam.positionCount = 2;
            coreBeam.startColor = Color.white;
            coreBeam.endColor = Color.white;
            coreBeam.startWidth = 0.01f;
            coreBeam.endWidth = 0.01f;
            coreBeam.numCapVertices = 8;
            coreBeam.numCornerVertices = 8;
            // Core and outer beams stay disabled until UpdateBeams sees charge above 35 %.
            coreBeam.enabled = false;

            GameObject outerObj = new GameObject("LastPrism_RainbowOuter");
            outerObj.transform.SetParent(transform, false);
            outerBeam = outerObj.AddComponent<LineRenderer>();
            outerBeam.material = beamMaterial;
            outerBeam.useWorldSpace = true;
            outerBeam.positionCount = 2;
            outerBeam.startColor = Color.magenta;
            outerBeam.endColor = Color.cyan;
            outerBeam.startWidth = 0.01f;
            outerBeam.endWidth = 0.01f;
            outerBeam.numCapVertices = 8;
            outerBeam.numCornerVertices = 8;
            outerBeam.sortingLayerID = coreBeam.sortingLayerID;
            outerBeam.sortingOrder = coreBeam.sortingOrder - 1;
            outerBeam.enabled = false;

            GameObject audioObj = new GameObject("LastPrism_Audio");
            audioObj.transform.SetParent(transform, false);
            prismAudio = audioObj.AddComponent<AudioSource>();
            prismAudio.playOnAwake = false;
            prismAudio.loop = true;
            prismAudio.spatialBlend = 0f; // 2D
            prismAudio.volume = 0.15f;
            prismAudio.pitch = 0.8f;

            // The hum clip is an 8 s mono loop: 44,100 × 8 = 352,800 samples.
            int sampleRate = 44100;
            int clipSamples = sampleRate * 8; // 8 second loop
            float[] samples = new float[clipSamples];

            for (int i = 0; i < clipSamples; i++)
            {
                float t = (float)i / sampleRate;
                // With w = 2π, Sin(w·f·t) is a sine wave at f hertz.
                float w = Mathf.PI * 2f;

                // Slow glassy hum with deterministic wobbles.
                float swelling =
                    Mathf.Sin(w * 110f * t) * 0.30f +
                    Mathf.Sin(w * 220f * t) * 0.18f +
                    Mathf.Sin(w * 330f * t) * 0.12f;

                float harmonics =
                    Mathf.Sin(w * 660f * t) * 0.09f +
                    Mathf.Sin(w * 990f * t) * 0.06f +
                    Mathf.Sin(w * 1320f * t) * 0.035f;

                // Deterministic crystalline shimmer.
                float shimmerLfo =
                    0.60f
                    + 0.18f * Mathf.Sin(w * 2.17f * t)
                    + 0.12f * Mathf.Sin(w * 3.71f * t + 1.3f)
                    + 0.10f * Mathf.Sin(w * 5.23f * t + 2.1f);

                // The drift is added to the 440 Hz tone's phase in cycles, so it gently bends that
                // tone's pitch; it stays within ±0.29 cycles.
                float shimmerDrift =
                    0.14f * Mathf.Sin(w * 1.37f * t) +
                    0.09f * Mathf.Sin(w * 2.83f * t + 0.7f) +
                    0.06f * Mathf.Sin(w * 4.19f * t + 1.9f);

                float shimmerCore =
                    Mathf.Sin(w * (440f * t + shimmerDrift)) * 0.08f;

                // The summed amplitudes reach at most about 0.60 + 0.185 + 0.08 = 0.865, so after
                // the 0.55 gain the peak is near 0.48 and the clamp rarely takes effect.
                float sample = swelling + harmonics * shimmerLfo + shimmerCore;

                // A 30 ms ramp at each end brings the loop to zero at its seam, so no click is
                // heard when it wraps.
                float envelope = 1f;
                float fadeTime = 0.03f;
                float totalTime = (float)clipSamples / sampleRate;
                if (t < fadeTime) envelope = Mathf.Clamp01(t / fadeTime);
                else if (t > totalTime - fadeTime) envelope = Mathf.Clamp01((totalTime - t) / fadeTime);

                sample *= envelope;
                samples[i] = Mathf.Clamp(sample * 0.55f, -1f, 1f);
            }

            // The final false makes a non-streamed clip that holds the samples passed to SetData.
            prismSound = AudioClip.Create("LastPrism_MagicalCharge", clipSamples, 1, sampleRate, false);
            prismSound.SetData(samples, 0);
            prismAudio.clip = prismSound;

            // These must run after coreBeam exists, because the muzzle glow copies its sorting
            // layer. They also run before the impact and bounce objects below, which use
            // muzzleGlowSprite.
            CreateMuzzleGlow();
            CreatePrismParticles();
            CreateChargeEffects();
            CreateCrystalChimes();
            CreateMagicalSurge();
            CreateMagicalShatter();
            CreateMagicalAmbience();

            // One impact glow per beam, drawn at sorting order 1000 on the core's layer; it starts
            // inactive and is shown only while its beam hits something.
            for (int i = 0; i < beams.Length; i++)
            {
                GameObject impactObj = new GameObject("PrismImpact_" + i);
                impactObj.transform.SetParent(transform);

                SpriteRenderer sr = impactObj.AddComponent<SpriteRenderer>();
                sr.sprite = muzzleGlowSprite;
                sr.sortingLayerID = coreBeam.sortingLayerID;
                sr.sortingOrder = 1000;
                sr.color = Color.white;
                impactObj.transform.localScale = Vector3.one * 0.35f;
                impactObj.SetActive(false);

                impactEffects[i] = impactObj;
                impactRenderers[i] = sr;

                for (int s = 0; s < SparksPerImpact; s++)
                {
                    GameObject sparkObj = new GameObject("PrismImpact_Spark_" + i + "_" + s);
                    sparkObj.transform.SetParent(impactObj.transform, false);

                    SpriteRenderer sparkSr = sparkObj.AddComponent<SpriteRenderer>();
                    sparkSr.sprite = muzzleGlowSprite;
                    sparkSr.sortingLayerID = sr.sortingLayerID;
                    sparkSr.sortingOrder = sr.sortingOrder + 1;
                    // Sparks start disabled and UpdateImpactEffect enables them. After that,
                    // deactivating the parent impact object is enough to hide them.
                    sparkSr.enabled = false;

                    impactSparks[i, s] = sparkSr;
                }
            }

            // All bounce glows and sparks are created up front, so nothing is allocated for them
            // while firing.
            for (int beamIdx = 0; beamIdx < beams.Length; beamIdx++)
            {
                for (int bIdx = 0; bIdx < MaxVisualBounces; bIdx++)
                {
                    GameObject glowObj = new GameObject("LastPrism_BounceGlow_" + beamIdx + "_" + bIdx);
                    glowObj.transform.SetParent(transform, false);

                    SpriteRenderer glowSr = glowObj.AddComponent<SpriteRenderer>();
                    glowSr.sprite = muzzleGlowSprite;
                    glowSr.sortingLayerID = coreBeam.sortingLayerID;
                    glowSr.sortingOrder = 1001;
                    glowSr.enabled = false;

                    bounceGlows[beamIdx, bIdx] = glowSr;

                    for (int s = 0; s < SparksPerBounce; s++)
                    {
                        GameObject sparkObj = new GameObject("LastPrism_BounceSpark_" + beamIdx + "_" + bIdx + "_" + s);
                        sparkObj.transform.SetParent(glowObj.transform, false);

                        SpriteRenderer sparkSr = sparkObj.AddComponent<SpriteRenderer>();
                        sparkSr.sprite = muzzleGlowSprite;
                        sparkSr.sortingLayerID = glowSr.sortingLayerID;
                        sparkSr.sortingOrder = glowSr.sortingOrder + 1;
                        sparkSr.enabled = false;

                        bounceSparks[beamIdx, bIdx, s] = sparkSr;
                    }
                }
            }
        }
        /// <summary>
        /// Draws one firing frame and drives the charge-dependent audio. It relies on CreateBeams
        /// having run and on Update having already checked weaponHandler.gun.
        /// </summary>
        private void UpdateBeams()
        {
            Gun gun = weaponHandler.gun;

            Vector3 origin = gun.shootPosition != null
                ? gun.shootPosition.position
                : gun.transform.position;

            // Uses shootPosition's forward flattened to XY, falling back to gun.transform.up when
            // forward points along z.
            Vector3 baseDir = gun.shootPosition != null
                ? gun.shootPosition.forward
                : gun.transform.up;

            baseDir.z = 0f;
            if (baseDir.sqrMagnitude < 0.001f)
            {
                baseDir = gun.transform.up;
                baseDir.z = 0f;
            }
            baseDir.Normalize();

            // Remote copies use the owner's sent origin and aim, so their beam matches the owner's
            // even when the local gun transform differs.
            if (data != null && data.view != null && !data.view.IsMine)
            {
                origin = networkBeamOrigin;
                baseDir = networkAimDirection;
            }

            // rawCharge01 is linear in time, and smoothCharge eases it. For example, 0.75 s of
            // charge gives raw 0.25 but smooth 0.156 (3x² − 2x³), while 1.5 s gives 0.5 for both.
            float rawCharge01 = Mathf.Clamp01(chargeTime / MaxChargeTime);
            float smoothCharge = Mathf.SmoothStep(0f, 1f, rawCharge01);

            if (crystalAudio != null && crystalChimeClip != null)
            {
                crystalChimeTimer -= TimeHandler.deltaTime;

                // With the timer cleared by HideBeams, the first chime plays on the first firing
                // frame. Later chimes come every 0.75 s at no charge, shortening to every 0.35 s
                // at full charge.
                if (crystalChimeTimer <= 0f)
                {
                    // The six pitches are played in order and wrap around through
                    // crystalChimeIndex.
                    float[] pitches = { 0.85f, 0.92f, 1.00f, 1.08f, 0.96f, 1.14f };

                    crystalAudio.pitch = pitches[crystalChimeIndex];

                    float baseVolume = Mathf.Lerp(0.04f, 0.09f, smoothCharge);
                    // Between 90 % and 100 % charge the chime volume is eased down to 35 %, so at
                    // full charge a chime plays at 0.09 × 0.35 ≈ 0.03.
                    float chimeSurgeT = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.90f, 1.00f, rawCharge01));

                    crystalAudio.volume = baseVolume * Mathf.Lerp(1.00f, 0.35f, chimeSurgeT);
                    crystalAudio.PlayOneShot(crystalChimeClip);

                    crystalChimeIndex = (crystalChimeIndex + 1) % pitches.Length;
                    crystalChimeTimer = Mathf.Lerp(0.75f, 0.35f, smoothCharge);
                }
            }

            // chargeTime is capped at exactly MaxChargeTime, so rawCharge01 does reach 1, and the
            // 0.999 threshold is met at full charge.
            bool nowFullyCharged = rawCharge01 >= 0.999f;

            // On the first fully charged frame this starts the 0.35 s surge and the 0.4 s flash,
            // plays the surge clip, and restarts the shatter clip from the beginning at full pitch
            // and volume. HideBeams clears wasFullyCharged, so every press that reaches full
            // charge triggers this again.
            if (nowFullyCharged && !wasFullyCharged)
            {
                chargeSurgeTimer = ChargeSurgeDuration;
                chargeFlashTimer = ChargeFlashDuration;

                if (surgeAudio != null && surgeClip != null)
                    surgeAudio.Play();

                if (shatterAudio != null && shatterClip != null)
                {
                    shatterAudio.Stop();
                    shatterAudio.pitch = 1.0f;
                    shatterAudio.volume = 1.0f;
                    shatterAudio.Play();
                }
            }

            wasFullyCharged = nowFullyCharged;

            if (chargeSurgeTimer > 0f)
                chargeSurgeTimer = Mathf.Max(0f, chargeSurgeTimer - TimeHandler.deltaTime);

            if (chargeFlashTimer > 0f)
                chargeFlashTimer = Mathf.Max(0f, chargeFlashTimer - TimeHandler.deltaTime);

            // The surge falls off quadratically: 1 at the trigger, 0.25 halfway through (0.175 s
            // left), and 0 at the end.
            float surgeT = chargeSurgeTimer / ChargeSurgeDuration;
            float surgeStrength = surgeT * surgeT;
            // Only at full charge, a ±6 % wobble at 12 rad/s (about 1.9 Hz) is added to the core
            // and outer widths.
            float fullyChargedPulse = nowFullyCharged
                ? Mathf.Sin(Time.time * 12f) * 0.06f
                : 0f;

            // The hum runs only while the character is playing and alive. The firing check repeats
            // Update's choice between local input and network state.
            if (prismAudio != null && data != null && data.isPlaying && !data.dead && input != null)
            {
                bool isFiring = data.view != null && data.view.IsMine ? input.shootIsPressed : networkIsFiring;

                if (isFiring)
                {
                    if (!prismAudio.isPlaying) prismAudio.Play();
                    UpdateMagicalResonance(smoothCharge);
                }
            }

            // The fan narrows from 25° to 0° as charge rises. Beam angles are (i − 2.5) × spread /
            // 2.5, so at spread 25 they are −25, −15, −5, 5, 15 and 25 degrees, and at 12.5 they
            // are ±12.5, ±7.5 and ±2.5.
            float loadSpread = Mathf.Lerp(25f, 0f, smoothCharge);
            // Coloured beam width grows linearly with raw charge, from 0.09 to 0.28.
            float outerWidth = Mathf.Lerp(0.09f, 0.28f, rawCharge01);

            for (int i = 0; i < beams.Length; i++)
            {
                float angle = (i - 2.5f) * loadSpread / 2.5f;
                Vector3 direction = Quaternion.Euler(0, 0, angle) * baseDir;

                LineRenderer beam = beams[i];
                beam.enabled = true;
                beam.startWidth = outerWidth;
                beam.endWidth = outerWidth;

                // The gun's reflects count is clamped to 0–10, so there is always a pre-built glow
                // for each bounce.
                int bounceCount = Mathf.Clamp(weaponHandler.gun.reflects, 0, MaxVisualBounces);

                // The path holds the origin plus one point per segment. Writing it into the
                // renderer is what DetectLaserTargets later reads to find targets.
                BeamPathResult result = CalculateBeamPath(origin, direction, bounceCount);
                beam.positionCount = result.points.Count;

                for (int j = 0; j < result.points.Count; j++)
                    beam.SetPosition(j, result.points[j]);

                UpdateImpactEffect(i, result, chargeTime / MaxChargeTime);

                // Coloured beams fade out between 65 % charge and full charge. They stay enabled
                // even at zero alpha, so DetectLaserTargets keeps using their paths at full
                // charge.
                float outerFade = Mathf.InverseLerp(0.65f, 1f, rawCharge01);
                outerFade = Mathf.SmoothStep(0f, 1f, outerFade);
                float outerOpacity = 1f - outerFade;

                Color outerColor = beam.startColor;
                outerColor.a = outerOpacity;
                beam.startColor = outerColor;
                beam.endColor = outerColor;

                UpdateBounceGlows(i, result.points, rawCharge01);
            }

            if (coreBeam != null)
            {
                // The core fades in from 35% charge to full, which is where it reaches full
                // opacity.
                float coreFade = Mathf.InverseLerp(0.35f, 1f, rawCharge01);
                coreFade = Mathf.SmoothStep(0f, 1f, coreFade);
                // Below 0.01 fade the core is switched off; this covers all charge up to 35 %.
                bool coreVisible = coreFade > 0.01f;
                coreBeam.enabled = coreVisible;

                if (coreBeam.enabled)
                {
                    // The core follows beam 2. Its angle is −spread/5, so at zero charge it sits
                    // 5° off the aim, and at full charge all beams coincide with it.
                    LineRenderer sourceBeam = beams[2];

                    if (sourceBeam != null && sourceBeam.positionCount >= 2)
                    {
                        coreBeam.positionCount = sourceBeam.positionCount;

                        for (int j = 0; j < sourceBeam.positionCount; j++)
                        {
                            coreBeam.SetPosition(j, sourceBeam.GetPosition(j));
                        }

                        // Core width goes from 0.01 to 0.24 with the fade, is multiplied by up to
                        // 1.65 at the start of the surge, and wobbles ±6 % at full charge.
                        float coreWidth = Mathf.Lerp(0.01f, 0.24f, coreFade);
                        coreWidth *= 1f + (surgeStrength * ChargeSurgeStrength) + fullyChargedPulse;

                        coreBeam.startWidth = coreWidth;
                        coreBeam.endWidth = coreWidth;

                        Color coreColor = Color.white;
                        coreColor.a = coreFade;
                        coreBeam.startColor = coreColor;
                        coreBeam.endColor = coreColor;
                    }
                }
            }

            if (outerBeam != null && coreBeam != null)
            {
                // The outer glow shows exactly when the core does and copies its points, so it
                // always sits directly behind the core.
                outerBeam.enabled = coreBeam.enabled;

                if (outerBeam.enabled)
                {
                    outerBeam.positionCount = coreBeam.positionCount;

                    for (int j = 0; j < coreBeam.positionCount; j++)
                    {
                        outerBeam.SetPosition(j, coreBeam.GetPosition(j));
                    }

                    float outerFade = Mathf.InverseLerp(0.35f, 1f, rawCharge01);
                    outerFade = Mathf.SmoothStep(0f, 1f, outerFade);

                    // At full fade the width is 0.5; at the start of the surge it is 0.5 × 1.975 ≈
                    // 0.99.
                    float outerWidthAndPower = Mathf.Lerp(0.02f, 0.5f, outerFade);
                    // Outer glow width grows with the surge and wobbles with the full-charge
                    // pulse.
                    outerWidthAndPower *= 1f + (surgeStrength * 0.975f) + (fullyChargedPulse * 1.5f);

                    outerBeam.startWidth = outerWidthAndPower;
                    outerBeam.endWidth = outerWidthAndPower;

                    // Slow rainbow pulse.
                    Color outerColor = Color.HSVToRGB(
                        Mathf.Repeat(Time.time * 0.25f, 1f),
                        1f,
                        1f
                    );

                    // The outer glow's alpha never exceeds 0.75, so the white core still shows
                    // through it.
                    outerColor.a = outerFade * 0.75f;
                    outerBeam.startColor = outerColor;
                    outerBeam.endColor = outerColor;
                }
            }

            if (muzzleGlow != null)
            {
                // At the peak of the surge the glow is 2.4× larger. At full charge with the 1.12
                // pulse this gives 0.8 × 2.4 × 1.12 ≈ 2.15.
                float surgePower = surgeStrength * 1.4f;
                float pulse = nowFullyCharged
                    ? 1f + Mathf.Sin(Time.time * 12f) * 0.12f
                    : 1f;

                muzzleGlow.enabled = true;
                // The glow sits at the beam origin, which on a remote copy is the origin received
                // from the owner.
                muzzleGlowObject.transform.position = origin;

                float glowScale = Mathf.Lerp(0.2f, 0.8f, smoothCharge);
                glowScale *= (1f + surgePower) * pulse;

                muzzleGlowObject.transform.localScale = Vector3.one * glowScale;

                // Slow rainbow pulse.
                Color glowColor = Color.HSVToRGB(
                    Mathf.Repeat(Time.time * 0.2f, 1f),
                    0.45f,
                    1f
                );

                glowColor.a = Mathf.Lerp(0.35f, 0.95f, smoothCharge);
                muzzleGlow.color = glowColor;
            }

            // Particles and the charge flash centre on the glow's position, which was just set to
            // the beam origin.
            if (muzzleGlowObject != null)
            {
                UpdatePrismParticles(muzzleGlowObject.transform.position, rawCharge01, nowFullyCharged, surgeStrength);
            }

            if (muzzleGlowObject != null)
            {
                UpdateChargeEffects(muzzleGlowObject.transform.position);
            }

            if (ambienceAudio != null && ambienceClip != null)
            {
                // A clip that UpdateAmbienceFade paused still has a playback time above zero, so
                // it is resumed where it stopped rather than restarted.
                if (!ambienceAudio.isPlaying)
                {
                    if (ambienceAudio.time > 0.01f)
                        ambienceAudio.UnPause();
                    else
                        ambienceAudio.Play();
                }

                // The target volume goes from 0.06 to 0.25 with charge. At a fade-in speed of 1.5
                // per second, rising from silence to 0.25 takes about 0.17 s.
                float targetAmbienceVolume = Mathf.Lerp(0.06f, AmbienceMaxVolume, smoothCharge);

                ambienceFadeVolume = Mathf.MoveTowards(
                    ambienceFadeVolume,
                    targetAmbienceVolume,
                    AmbienceFadeInSpeed * TimeHandler.deltaTime
                );

                ambienceAudio.volume = ambienceFadeVolume;
            }
        }

        /// <summary>
        /// Synthesizes the one-shot played at full charge: 1.5 s at 44,100 Hz, which is 66,150 mono
        /// samples.
        /// </summary>
        private void CreateMagicalSurge()
        {
            GameObject surgeObj = new GameObject("LastPrism_MagicalSurge");
            surgeObj.transform.SetParent(transform, false);

            surgeAudio = surgeObj.AddComponent<AudioSource>();
            surgeAudio.playOnAwake = false;
            surgeAudio.loop = false;
            surgeAudio.spatialBlend = 0f;

            surgeAudio.volume = 0.4f;

            int sampleRate = 44100;

            int samples = Mathf.RoundToInt(sampleRate * 1.50f);
            float[] data = new float[samples];

            // The fixed seed makes the noise, and so the clip, identical every time it is built.
            System.Random rng = new System.Random(438);

            float noiseState = 0f;
            float darkNoiseState = 0f;

            for (int i = 0; i < samples; i++)
            {
                float time = i / (float)sampleRate;
                float tau = Mathf.PI * 2f;

                // An 8 ms linear attack followed by exp(−3t) decay: about 0.22 after 0.5 s and
                // about 0.011 by the end at 1.5 s.
                float envelope = Mathf.Clamp01(time / 0.008f) * Mathf.Exp(-time * 3.0f);

                // Low body.
                float sfx =
                    Mathf.Sin(tau * (155f * time - 38f * time * time)) * 0.8f +
                    Mathf.Sin(tau * (70f * time - 12f * time * time)) * 0.45f;

                // Bright swell layered over the body.
                float hypeRise =
                    Mathf.Sin(tau * 261.63f * time) * 0.2f +
                    Mathf.Sin(tau * 523.25f * time) * 0.18f +
                    Mathf.Sin(tau * 784f * time) * 0.12f;

                // Controlled dark noise.
                float white = (float)(rng.NextDouble() * 2.0 - 1.0);

                // Two one-pole low-pass filters with coefficients 0.12 and 0.008; subtracting the
                // slower from the faster removes the deepest rumble and keeps a mid-band noise.
                noiseState += (white - noiseState) * 0.12f;
                darkNoiseState += (white - darkNoiseState) * 0.008f;

                // The noise fades faster than the main envelope (exp(−4t)), so it mainly colours
                // the opening.
                float darkNoise =
                    (noiseState - darkNoiseState) *
                    Mathf.Exp(-time * 4.0f) *
                    1.30f;

                // Fast-decaying magical sparkle.
                float sparkle =
                    Mathf.Sin(tau * (1046f * time + 0.2f * Mathf.Sin(tau * 6f * time))) *
                    Mathf.Exp(-time * 2.0f) *
                    0.18f;

                // The body's phase terms sweep downward. A phase of f·t − k·t² has frequency f −
                // 2k·t, so the first tone falls from 155 Hz to 41 Hz and the second from 70 Hz to
                // 34 Hz over the clip.
                float sample =
                    (sfx + hypeRise + darkNoise + sparkle) * envelope;

                // Tanh soft-limits each sample into (−1, 1), which rounds off peaks instead of
                // cutting them sharply.
                data[i] = (float)System.Math.Tanh(sample * 0.80f);
            }

            surgeClip = AudioClip.Create("LastPrism_PowerfulSurge", samples, 1, sampleRate, false);
            surgeClip.SetData(data, 0);

            surgeAudio.clip = surgeClip;
        }
        /// <summary>
        /// Loads the shatter clip from an embedded wav. If loading throws, the error is logged and
        /// shatterClip stays null, and UpdateBeams checks it before playing.
        /// </summary>
        private void CreateMagicalShatter()
        {
            GameObject obj = new GameObject("LastPrism_CrystalShatter");
            obj.transform.SetParent(transform, false);

            shatterAudio = obj.AddComponent<AudioSource>();
            shatterAudio.playOnAwake = false;
            shatterAudio.loop = false;
            shatterAudio.spatialBlend = 0f;

            shatterAudio.volume = 0.2f;

            try
            {
                shatterClip = WavLoader.LoadEmbedded("TerrariaCards.Sounds.LastPrism_Shatter.wav");
                shatterAudio.clip = shatterClip;

                PrismLog.LogInfo("[Last Prism] Embedded shatter sound loaded.");
            }
            catch (Exception e)
            {
                PrismLog.LogError("[Last Prism] Failed to load shatter: " + e);
            }
        }

        /// <summary>
        /// Every 0.45–1.2 s (chosen at random) picks new targets: pitch within ±6 % and volume
        /// within ±12 %. The hum eases toward them, and the wobble's depth grows with charge.
        /// </summary>
        private void UpdateMagicalResonance(float smoothCharge)
        {
            if (prismAudio == null)
                return;

            float dt = TimeHandler.deltaTime;

            resonanceTimer -= dt;

            if (resonanceTimer <= 0f)
            {
                resonancePitchTarget = UnityEngine.Random.Range(0.94f, 1.06f);
                resonanceVolumeTarget = UnityEngine.Random.Range(0.88f, 1.12f);
                resonanceTimer = UnityEngine.Random.Range(0.45f, 1.2f);
            }

            // Smoothing that does not depend on frame rate: 1 − e^(−3·dt) is about 0.049 per frame
            // at 60 fps and closes about 95 % of the gap in one second.
            float smooth = 1f - Mathf.Exp(-dt * 3.0f);

            resonancePitch = Mathf.Lerp(resonancePitch, resonancePitchTarget, smooth);
            resonanceVolume = Mathf.Lerp(resonanceVolume, resonanceVolumeTarget, smooth);

            // Example at zero charge with a pitch target of 1.06: the base pitch is 0.85, the
            // wobble depth is 0.25, so the final pitch is 0.85 × (1 + 0.25 × 0.06) ≈ 0.863.
            float basePitch = Mathf.Lerp(0.85f, 1.30f, smoothCharge);
            float baseVolume = Mathf.Lerp(0.0035f, 0.09f, smoothCharge);

            float resonanceStrength = Mathf.Lerp(0.25f, 1.00f, smoothCharge);

            float finalPitch = basePitch * Mathf.Lerp(1f, resonancePitch, resonanceStrength);
            float finalVolume = baseVolume * Mathf.Lerp(1f, resonanceVolume, resonanceStrength);

            prismAudio.pitch = finalPitch;
            prismAudio.volume = finalVolume;
        }

        /// <summary>
        /// Shows the glow at the beam's final hit. hitSomething describes only the last segment, so
        /// a beam that bounces and then runs into open space shows no impact glow.
        /// </summary>
        private void UpdateImpactEffect(int beamIndex, BeamPathResult result, float charge)
        {
            GameObject impactObj = impactEffects[beamIndex];
            SpriteRenderer sr = impactRenderers[beamIndex];

            if (impactObj == null || sr == null)
                return;

            if (!result.hitSomething)
            {
                impactObj.SetActive(false);
                return;
            }

            impactObj.SetActive(true);
            impactObj.transform.position = result.hitPoint;

            // Turns the sprite to match the surface normal.
            float angle = Mathf.Atan2(result.hitNormal.y, result.hitNormal.x) * Mathf.Rad2Deg;
            impactObj.transform.rotation = Quaternion.Euler(0f, 0f, angle);

            float impactPulse = 1f + Mathf.Sin(Time.time * 18f + beamIndex) * 0.15f;
            // Scale goes from 0.35 to 1.10 with charge and pulses ±15 %; adding the beam index to
            // the phase keeps the six impacts out of step.
            float impactScale = Mathf.Lerp(0.35f, 1.10f, charge) * impactPulse;
            impactObj.transform.localScale = Vector3.one * impactScale;

            Color impactColor = Color.HSVToRGB(
                Mathf.Repeat(Time.time * 0.4f + beamIndex / 6f, 1f),
                0.45f,
                1f
            );

            impactColor.a = Mathf.Lerp(0.75f, 1f, charge);
            sr.color = impactColor;

            for (int s = 0; s < SparksPerImpact; s++)
            {
                SpriteRenderer sparkSr = impactSparks[beamIndex, s];
                if (sparkSr == null)
                    continue;

                // sparkT is a sawtooth from 0 to 1 with a different rate and offset for each
                // spark. As it rises the spark moves outward, shrinks and fades, then jumps back
                // to the centre.
                float sparkT = Mathf.Repeat(Time.time * (2.0f + s * 0.18f) + s / (float)SparksPerImpact + beamIndex * 0.13f, 1f);
                float angleOffset = s * Mathf.PI * 2f / SparksPerImpact + Mathf.Sin(Time.time * 2f + s) * 0.25f;

                float radius = Mathf.Lerp(0.08f, Mathf.Lerp(0.75f, 1.35f, charge), sparkT);

                Vector3 sparkOffset = new Vector3(
                    Mathf.Cos(angleOffset),
                    Mathf.Sin(angleOffset),
                    0f
                ) * radius;

                // Dividing by the parent's pulsing scale keeps spark offsets and sizes in world
                // units; the Max prevents division by zero.
                float impactScaleValue = Mathf.Max(0.01f, impactObj.transform.localScale.x);
                sparkSr.transform.localPosition = sparkOffset / impactScaleValue;

                float sparkScale = Mathf.Lerp(0.2f, 0.035f, sparkT);
                sparkSr.transform.localScale = Vector3.one * (sparkScale / impactScaleValue);

                Color sparkColor = Color.HSVToRGB(
                    Mathf.Repeat(Time.time * 0.2f + s / (float)SparksPerImpact, 1f),
                    0.8f,
                    1f
                );

                sparkColor.a = (1f - sparkT) * Mathf.Lerp(0.6f, 1f, charge);
                sparkSr.color = sparkColor;
                sparkSr.enabled = true;
            }
        }

        /// <summary>
        /// The path points are the origin, each reflection point and the end point, so the interior
        /// points count − 2 are reflections. For example, 4 points give bounce glows at points[1]
        /// and points[2].
        /// </summary>
        private void UpdateBounceGlows(int beamIndex, List<Vector3> beamPoints, float charge)
        {
            if (beamPoints == null)
                return;

            // Paths always have at least two points, so this is never negative; a straight beam
            // gives 0, and every glow is hidden.
            int reflectPointCount = Mathf.Min(beamPoints.Count - 2, MaxVisualBounces);

            for (int bounce = 0; bounce < MaxVisualBounces; bounce++)
            {
                SpriteRenderer bounceGlow = bounceGlows[beamIndex, bounce];
                if (bounceGlow == null)
                    continue;

                if (bounce >= reflectPointCount)
                {
                    bounceGlow.enabled = false;

                    for (int s = 0; s < SparksPerBounce; s++)
                    {
                        if (bounceSparks[beamIndex, bounce, s] != null)
                            bounceSparks[beamIndex, bounce, s].enabled = false;
                    }

                    continue;
                }

                bounceGlow.enabled = true;
                bounceGlow.transform.position = beamPoints[bounce + 1];

                float pulse = 1f + Mathf.Sin(Time.time * 16f + bounce * 1.5f) * 0.12f;
                float glowScale = Mathf.Lerp(0.28f, 0.94f, charge) * pulse;
                bounceGlow.transform.localScale = Vector3.one * glowScale;

                Color glowColor = Color.HSVToRGB(
                    Mathf.Repeat(Time.time * 0.3f + beamIndex / 6f + bounce * 0.1f, 1f),
                    0.55f,
                    1f
                );

                glowColor.a = Mathf.Lerp(0.8f, 1f, charge);
                bounceGlow.color = glowColor;

                // glowScale is passed on so the sparks can cancel out their parent's scale.
                UpdateBounceSparks(beamIndex, bounce, charge, glowScale);
            }
        }

        /// <summary>
        /// Collapses every beam, hides every glow, stops every sound except the ambience (which
        /// UpdateAmbienceFade fades out), and clears per-press state so the next press starts
        /// fresh.
        /// </summary>
        private void HideBeams()
        {
            for (int i = 0; i < beams.Length; i++)
            {
                if (beams[i] != null)
                {
                    beams[i].enabled = false;
                    // Coloured and core beams collapse to two points at the world origin; the
                    // outer beam drops to zero points.
                    beams[i].positionCount = 2;
                    beams[i].SetPosition(0, Vector3.zero);
                    beams[i].SetPosition(1, Vector3.zero);
                }
            }

            if (coreBeam != null)
            {
                coreBeam.enabled = false;
                coreBeam.positionCount = 2;
                coreBeam.SetPosition(0, Vector3.zero);
                coreBeam.SetPosition(1, Vector3.zero);
            }

            if (outerBeam != null)
            {
                outerBeam.enabled = false;
                outerBeam.positionCount = 0;
            }

            if (prismAudio != null && prismAudio.isPlaying)
                prismAudio.Stop();

            if (crystalAudio != null)
                crystalAudio.Stop();

            // With the timer at zero, the next press plays its first chime immediately, starting
            // from the first pitch.
            crystalChimeTimer = 0f;
            crystalChimeIndex = 0;
            wasFullyCharged = false;
            chargeSurgeTimer = 0f;

            if (muzzleGlow != null)
                muzzleGlow.enabled = false;

            for (int i = 0; i < PrismParticleCount; i++)
            {
                if (prismParticles[i] != null)
                    prismParticles[i].enabled = false;
            }

            prismParticleTime = 0f;

            chargeFlashTimer = 0f;

            if (chargeFlash != null)
                chargeFlash.enabled = false;

            if (shockwaveRing != null)
                shockwaveRing.enabled = false;

            // Deactivating the impact objects also hides their child sparks.
            HideImpactEffects();

            for (int beamIdx = 0; beamIdx < beams.Length; beamIdx++)
            {
                for (int bIdx = 0; bIdx < MaxVisualBounces; bIdx++)
                {
                    if (bounceGlows[beamIdx, bIdx] != null)
                        bounceGlows[beamIdx, bIdx].enabled = false;

                    for (int s = 0; s < SparksPerBounce; s++)
                    {
                        if (bounceSparks[beamIdx, bIdx, s] != null)
                            bounceSparks[beamIdx, bIdx, s].enabled = false;
                    }
                }
            }

            // The wobble returns to neutral, and the zero timer makes the next press pick new
            // targets on its first frame.
            resonanceTimer = 0f;
            resonancePitch = 1f;
            resonancePitchTarget = 1f;
            resonanceVolume = 1f;
            resonanceVolumeTarget = 1f;

            if (surgeAudio != null && surgeAudio.isPlaying)
                surgeAudio.Stop();

            if (shatterAudio != null && shatterAudio.isPlaying)
                shatterAudio.Stop();
        }

        private void HideImpactEffects()
        {
            for (int i = 0; i < impactEffects.Length; i++)
            {
                if (impactEffects[i] != null)
                    impactEffects[i].SetActive(false);
            }
        }

        /// <summary>
        /// Traces one beam with up to maxBounces reflections, sharing BeamLength across all
        /// segments. Each pass casts a ray, keeps the nearest solid non-player hit, appends its
        /// point, and reflects off it.
        /// </summary>
        private BeamPathResult CalculateBeamPath(Vector3 origin, Vector3 direction, int maxBounces)
        {
            BeamPathResult result = new BeamPathResult();
            result.points.Add(origin);

            Vector2 currentOrigin = origin;
            Vector2 currentDirection = ((Vector2)direction).normalized;
            float remainingDistance = BeamLength;

            for (int bounce = 0; bounce <= maxBounces; bounce++)
            {
                // The loop below picks the smallest distance itself, so it does not depend on the
                // order of the hits.
                RaycastHit2D[] hits = Physics2D.RaycastAll(currentOrigin, currentDirection, remainingDistance);

                float closestDistance = remainingDistance;
                bool didHit = false;
                RaycastHit2D closestHit = new RaycastHit2D();

                foreach (RaycastHit2D hit in hits)
                {
                    if (hit.collider == null)
                        continue;

                    // Trigger colliders and anything under a Player are passed through: players
                    // are damaged separately and never stop or reflect the beam.
                    if (hit.collider.isTrigger)
                        continue;

                    Player hitPlayer = hit.collider.GetComponentInParent<Player>();
                    if (hitPlayer != null)
                        continue;

                    if (hit.distance >= closestDistance)
                        continue;

                    closestDistance = hit.distance;
                    closestHit = hit;
                    didHit = true;
                }

                // On a miss, closestDistance is still the remaining length, so the point marks the
                // end of the beam.
                Vector2 hitPoint = currentOrigin + currentDirection * closestDistance;
                result.points.Add(hitPoint);

                remainingDistance -= closestDistance;

                if (didHit)
                {
                    result.hitSomething = true;
                    result.hitPoint = hitPoint;
                    result.hitNormal = closestHit.normal;
                }
                else
                {
                    result.hitSomething = false;
                }

                // Stops at a miss, after maxBounces reflections, or when length runs out. For
                // example, with walls 10 and 15 units away, the remaining length goes 40 → 29.99 →
                // 14.98 before the third segment.
                if (!didHit || bounce >= maxBounces || remainingDistance <= 0.01f)
                    break;

                currentDirection = Vector2.Reflect(currentDirection, closestHit.normal).normalized;
                // The 0.01 nudge moves the next cast off the surface it just hit, so that surface
                // is not found again at zero distance; the nudge is taken out of the remaining
                // length.
                currentOrigin = hitPoint + currentDirection * 0.01f;
                remainingDistance -= 0.01f;
            }

            return result;
        }

        /// <summary>
        /// Result of one trace; hitPoint and hitNormal describe only the final segment's hit.
        /// </summary>
        private class BeamPathResult
        {
            public bool hitSomething = false;
            public Vector3 hitPoint = Vector3.zero;
            public Vector3 hitNormal = Vector3.zero;
            public List<Vector3> points = new List<Vector3>();
        }

        /// <summary>
        /// One damage tick. It casts along each enabled coloured beam's current segments, gathers
        /// the distinct living players other than the owner, then applies damage and any slow,
        /// knockback, poison or stun. It runs only for the owner of the view.
        /// </summary>
        private void DetectLaserTargets()
        {
            Player owner = GetComponent<Player>();
            if (owner == null || owner.data == null || owner.data.view == null || !owner.data.view.IsMine)
                return;

            // A player crossed by several beams or segments in one tick is hit only once.
            HashSet<Player> hitPlayers = new HashSet<Player>();

            foreach (LineRenderer beam in beams)
            {
                if (beam == null || !beam.enabled)
                    continue;

                // The segments are the renderer positions UpdateBeams wrote this frame, so damage
                // follows the drawn path, including its bounces.
                for (int i = 0; i < beam.positionCount - 1; i++)
                {
                    Vector2 start = beam.GetPosition(i);
                    Vector2 segmentDirection = beam.GetPosition(i + 1) - (Vector3)start;
                    float length = segmentDirection.magnitude;

                    if (length < 0.001f)
                        continue;

                    Vector2 direction = segmentDirection / length;

                    // Unlike CalculateBeamPath, this cast keeps player colliders. Because each
                    // segment ends at a wall, only players along the drawn path are reached.
                    RaycastHit2D[] hits = Physics2D.RaycastAll(start, direction, length);

                    foreach (RaycastHit2D hit in hits)
                    {
                        if (hit.collider == null)
                            continue;

                        Player target = hit.collider.GetComponentInParent<Player>();

                        if (target == null)
                            continue;

                        if (target == owner)
                            continue;

                        if (target.data == null)
                            continue;

                        if (target.data.dead)
                            continue;

                        hitPlayers.Add(target);
                    }
                }
            }

            foreach (Player enemy in hitPlayers)
            {
                HealthHandler enemyHealth = enemy.GetComponent<HealthHandler>();
                if (enemyHealth == null)
                    continue;

                // Damage scales linearly from 1× at no charge to 2.5× at full. For example, a gun
                // damage of 40 gives 40 per tick at the start, 70 at 1.5 s, and 100 at 3 s.
                float chargeMultiplier = Mathf.Lerp(1.0f, 2.5f, Mathf.Clamp01(chargeTime / MaxChargeTime));
                float baseDamage = weaponHandler.gun.damage;

                float laserDamage = baseDamage * chargeMultiplier;

                // Push direction runs from owner to enemy, not along the beam; if the two overlap,
                // it defaults to right.
                Vector2 hitDirection = enemy.transform.position - owner.transform.position;
                if (hitDirection.sqrMagnitude < 0.001f)
                {
                    hitDirection = Vector2.right;
                }

                // The damage is passed as a vector whose length is the damage amount and whose
                // direction is the push direction.
                Vector2 damageForce = hitDirection.normalized * laserDamage;
                enemyHealth.CallTakeDamage(
                    damageForce,
                    enemy.transform.position,
                    weaponHandler.gun.gameObject,
                    owner,
                    true
                );

                // Knockback lands only on ticks where knockbackTimer has reached 0.2 s, as an
                // impulse of knockback × 20 along the push direction.
                if (knockbackTimer >= KnockbackInterval)
                {
                    float knockback = weaponHandler.gun.knockback;

                    if (knockback > 0f)
                    {
                        Vector2 knockForce = hitDirection.normalized * (knockback * 20f);
                        enemyHealth.CallTakeForce(
                            knockForce,
                            ForceMode2D.Impulse,
                            false,
                            false,
                            0f
                        );
                    }
                }

                // Poison applies only in offline mode. It uses the first RayHitPoison found,
                // including inactive children, on the gun's spawn objects.
                if (PhotonNetwork.OfflineMode && weaponHandler.gun.objectsToSpawn != null)
                {
                    RayHitPoison foundPoison = null;
                    foreach (ObjectsToSpawn objectsToSpawn in weaponHandler.gun.objectsToSpawn)
                    {
                        if (objectsToSpawn == null || objectsToSpawn.AddToProjectile == null)
                            continue;

                        foundPoison = objectsToSpawn.AddToProjectile.GetComponentInChildren<RayHitPoison>(true);
                        if (foundPoison != null)
                            break;
                    }

                    if (foundPoison != null)
                    {
                        // A new poison starts only after the previous one's duration (at least 0.1
                        // s) has passed. Its total damage is five times the laser damage of this
                        // tick.
                        if (!poisonCooldowns.TryGetValue(enemy, out float nextAllowedTime) || Time.time >= nextAllowedTime)
                        {
                            DamageOverTime dot = enemy.GetComponent<DamageOverTime>();
                            if (dot != null)
                            {
                                float poisonDamage = laserDamage * 5f;
                                dot.TakeDamageOverTime(
                                    hitDirection.normalized * poisonDamage,
                                    enemy.transform.position,
                                    foundPoison.time,
                                    foundPoison.interval,
                                    foundPoison.color,
                                    null,
                                    weaponHandler.gun.gameObject,
                                    owner,
                                    true
                                );

                                poisonCooldowns[enemy] = Time.time + Mathf.Max(0.1f, foundPoison.time);
                            }
                        }
                    }
                }

                // Original effect slow.
                float slowPercent = weaponHandler.gun.slow;
                // Slow is sent by RPC to all clients. It is skipped while the target is blocking
                // and limited by slowTimer to one every 0.1 s.
                if (slowPercent > 0f
                    && slowTimer >= SlowInterval
                    && enemy.data != null
                    && enemy.data.view != null
                    && enemy.data.block != null
                    && !enemy.data.block.IsBlocking())
                {
                    enemy.data.view.RPC("RPCA_AddSlow", RpcTarget.All, new object[] { slowPercent, false });
                }

                // Original effect stun.
                if (PhotonNetwork.OfflineMode && weaponHandler.gun.objectsToSpawn != null)
                {
                    // Only the first spawn entry with a StunPlayer is used: once one is found,
                    // every path through the loop ends with break.
                    foreach (ObjectsToSpawn spawnData in weaponHandler.gun.objectsToSpawn)
                    {
                        if (spawnData == null || spawnData.effect == null)
                            continue;

                        StunPlayer stunPlayer = spawnData.effect.GetComponentInChildren<StunPlayer>(true);
                        if (stunPlayer == null)
                            continue;

                        // A target stunned less than 0.5 s ago is skipped this tick.
                        if (stunCooldowns.TryGetValue(enemy, out float nextAllowedTime) &&
                            Time.time < nextAllowedTime)
                        {
                            break;
                        }

                        if (enemy.data == null || enemy.data.stunHandler == null)
                            break;

                        // The stun time is clamped to 0–0.3 s whatever the effect specifies; zero
                        // or less means no stun is applied.
                        float stunTime = Mathf.Clamp(stunPlayer.time, 0f, 0.3f);
                        if (stunTime <= 0f)
                            break;

                        enemy.data.stunHandler.AddStun(stunTime);
                        stunCooldowns[enemy] = Time.time + StunCooldown;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Animates one bounce glow's sparks the same way as impact sparks but with smaller radii
        /// and sizes. Dividing by the glow's scale keeps them in world units.
        /// </summary>
        private void UpdateBounceSparks(int beamIndex, int bounceIndex, float charge, float glowScale)
        {
            float divisor = Mathf.Max(0.01f, glowScale);

            for (int s = 0; s < SparksPerBounce; s++)
            {
                SpriteRenderer sparkSr = bounceSparks[beamIndex, bounceIndex, s];
                if (sparkSr == null)
                    continue;

                float sparkT = Mathf.Repeat(
                    Time.time * (1.8f + s * 0.15f) +
                    s / (float)SparksPerBounce +
                    bounceIndex * 0.17f +
                    beamIndex * 0.11f,
                    1f
                );

                // The bounceIndex × 0.7 term turns each bounce's spark pattern, so neighbouring
                // glows do not line up.
                float angleOffset =
                    s * Mathf.PI * 2f / SparksPerBounce +
                    bounceIndex * 0.7f +
                    Mathf.Sin(Time.time * 3f + s) * 0.3f;

                float radius = Mathf.Lerp(0.04f, Mathf.Lerp(0.30f, 0.65f, charge), sparkT);

                Vector3 sparkOffset = new Vector3(
                    Mathf.Cos(angleOffset),
                    Mathf.Sin(angleOffset),
                    0f
                ) * radius;

                sparkSr.transform.localPosition = sparkOffset / divisor;

                float sparkScale = Mathf.Lerp(0.12f, 0.025f, sparkT);
                sparkSr.transform.localScale = Vector3.one * (sparkScale / divisor);

                Color sparkColor = Color.HSVToRGB(
                    Mathf.Repeat(Time.time * 0.25f + s / (float)SparksPerBounce + beamIndex / 6f, 1f),
                    0.85f,
                    1f
                );

                sparkColor.a = (1f - sparkT) * Mathf.Lerp(0.55f, 0.95f, charge);
                sparkSr.color = sparkColor;
                sparkSr.enabled = true;
            }
        }

        /// <summary>
        /// Builds a 64×64 soft white dot whose alpha is (1 − d)² from the centre to the edge; for
        /// example, halfway out it is 0.25. At 64 pixels per unit it is one world unit wide at
        /// scale 1, and the same sprite is reused by the particles, flash, impacts and bounce
        /// glows.
        /// </summary>
        private void CreateMuzzleGlow()
        {
            muzzleGlowTexture = new Texture2D(64, 64, TextureFormat.RGBA32, false);
            muzzleGlowTexture.filterMode = FilterMode.Bilinear;
            muzzleGlowTexture.wrapMode = TextureWrapMode.Clamp;

            Color[] pixels = new Color[64 * 64];
            // 31.5 lies halfway between pixel indices 0 and 63, so the falloff is symmetric.
            Vector2 center = new Vector2(31.5f, 31.5f);
            float radius = 32f;

            for (int y = 0; y < 64; y++)
            {
                for (int x = 0; x < 64; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), center) / radius;
                    float alpha = Mathf.Pow(Mathf.Clamp01(1f - dist), 2f);
                    pixels[y * 64 + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            muzzleGlowTexture.SetPixels(pixels);
            muzzleGlowTexture.Apply();

            muzzleGlowSprite = Sprite.Create(
                muzzleGlowTexture,
                new Rect(0, 0, 64, 64),
                new Vector2(0.5f, 0.5f),
                64f
            );

            muzzleGlowObject = new GameObject("LastPrism_MuzzleGlow");
            muzzleGlowObject.transform.SetParent(transform, false);

            muzzleGlow = muzzleGlowObject.AddComponent<SpriteRenderer>();
            muzzleGlow.sprite = muzzleGlowSprite;
            // coreBeam must already exist here; CreateBeams guarantees this by calling this method
            // after building the core.
            muzzleGlow.sortingLayerID = coreBeam.sortingLayerID;
            muzzleGlow.sortingOrder = coreBeam.sortingOrder + 1;
            muzzleGlow.enabled = false;
        }

        /// <summary>
        /// Builds the full-charge flash (one order above the glow) and the shockwave ring (one
        /// order below). Both stay hidden until chargeFlashTimer is set.
        /// </summary>
        private void CreateChargeEffects()
        {
            GameObject flashObj = new GameObject("LastPrism_ChargeFlash");
            flashObj.transform.SetParent(transform, false);
            chargeFlashTransform = flashObj.transform;

            chargeFlash = flashObj.AddComponent<SpriteRenderer>();
            chargeFlash.sprite = muzzleGlowSprite;
            // Reads muzzleGlow, so this must run after CreateMuzzleGlow.
            chargeFlash.sortingLayerID = muzzleGlow.sortingLayerID;
            chargeFlash.sortingOrder = muzzleGlow.sortingOrder + 1;
            chargeFlash.enabled = false;

            GameObject ringObj = new GameObject("LastPrism_Shockwave");
            ringObj.transform.SetParent(transform, false);
            shockwaveTransform = ringObj.transform;

            shockwaveRing = ringObj.AddComponent<SpriteRenderer>();
            shockwaveRing.sprite = CreateShockwaveSprite();
            shockwaveRing.sortingLayerID = muzzleGlow.sortingLayerID;
            shockwaveRing.sortingOrder = muzzleGlow.sortingOrder - 1;
            shockwaveRing.enabled = false;
        }

        private void CreatePrismParticles()
        {
            for (int i = 0; i < PrismParticleCount; i++)
            {
                GameObject particleObj = new GameObject("LastPrism_Particle_" + i);
                particleObj.transform.SetParent(transform, false);

                SpriteRenderer particleSr = particleObj.AddComponent<SpriteRenderer>();
                particleSr.sprite = muzzleGlowSprite;
                particleSr.sortingLayerID = muzzleGlow.sortingLayerID;
                particleSr.sortingOrder = muzzleGlow.sortingOrder - 1;
                particleSr.enabled = false;

                prismParticles[i] = particleSr;
                prismParticleTransforms[i] = particleObj.transform;

                // Offsets of 0 to 17/18 keep the particles out of phase. Speeds cycle through
                // 0.70, 0.82, 0.94, 1.06 and 1.18.
                prismParticleOffsets[i] = i / (float)PrismParticleCount;
                prismParticleSpeeds[i] = 0.70f + (i % 5) * 0.12f;
            }
        }

        /// <summary>
        /// Each particle loops through a life from 0 to 1, spiralling in from radius 1.30 to 0.08
        /// around the muzzle. During the surge, the whole swirl is pushed outward and enlarged.
        /// </summary>
        private void UpdatePrismParticles(Vector3 muzzlePosition, float charge, bool fullyCharged, float surgeStrength)
        {
            prismParticleTime += TimeHandler.deltaTime;
            float smoothCharge = Mathf.SmoothStep(0f, 1f, charge);

            for (int i = 0; i < PrismParticleCount; i++)
            {
                SpriteRenderer particleSr = prismParticles[i];
                if (particleSr == null)
                    continue;

                float speed = prismParticleSpeeds[i];

                // 0 -> 1 loop: far away -> burst into muzzle.
                float life = Mathf.Repeat(prismParticleTime * speed + prismParticleOffsets[i], 1f);

                float radius = Mathf.Lerp(1.30f, 0.08f, life);

                float particleChargeStart = i / (float)PrismParticleCount;
                // Particle 0 appears as soon as there is any charge; particle 17 needs a smoothed
                // charge above 17/18 or full charge.
                bool alreadyCharged = fullyCharged || smoothCharge > particleChargeStart;

                particleSr.enabled = alreadyCharged;

                if (particleSr.enabled)
                {
                    // Two turns per life (4π), plus a per-particle offset of 2.39996 rad so the
                    // starting angles spread out.
                    float angle = life * Mathf.PI * 4f + i * 2.39996f;

                    Vector3 offset = new Vector3(
                        Mathf.Cos(angle),
                        Mathf.Sin(angle),
                        0f
                    ) * radius;

                    // Explosive charge release: particles whip outward during full-charge surge.
                    offset *= 1f + (surgeStrength * 1.6f);

                    particleSr.transform.position = muzzlePosition + offset;

                    float scale = Mathf.Lerp(0.070f, 0.025f, life);

                    // Slightly bigger during the surge burst.
                    scale *= 1f + (surgeStrength * 1.8f);

                    particleSr.transform.localScale = Vector3.one * scale;

                    Color c = Color.HSVToRGB(
                        Mathf.Repeat(prismParticleTime * 0.18f + prismParticleOffsets[i], 1f),
                        0.8f,
                        1.0f
                    );

                    // Alpha follows sin(life·π), which is zero at both ends, so a particle's jump
                    // from the centre back out is not visible.
                    c.a = Mathf.Sin(life * Mathf.PI) * Mathf.Lerp(0.45f, 0.95f, smoothCharge);
                    particleSr.color = c;
                }
            }
        }

        /// <summary>
        /// Plays the 0.4 s full-charge flash and ring; normalized runs from 0 to 1 as
        /// chargeFlashTimer counts down.
        /// </summary>
        private void UpdateChargeEffects(Vector3 muzzlePosition)
        {
            if (chargeFlashTimer <= 0f)
            {
                if (chargeFlash != null)
                    chargeFlash.enabled = false;

                if (shockwaveRing != null)
                    shockwaveRing.enabled = false;

                return;
            }

            float normalized = 1f - (chargeFlashTimer / ChargeFlashDuration);
            normalized = Mathf.Clamp01(normalized);

            if (chargeFlash != null)
            {
                chargeFlash.enabled = true;
                chargeFlashTransform.position = muzzlePosition;

                // The flash grows from 0.4 to 1.8 at the midpoint (0.2 s) and shrinks back, while
                // its alpha fades linearly to zero.
                float flashScale = Mathf.Lerp(0.4f, 1.8f, Mathf.Sin(normalized * Mathf.PI));
                chargeFlashTransform.localScale = Vector3.one * flashScale;

                Color flashColor = Color.white;
                flashColor.a = (1f - normalized) * 0.95f;
                chargeFlash.color = flashColor;
            }

            if (shockwaveRing != null)
            {
                shockwaveRing.enabled = true;
                shockwaveTransform.position = muzzlePosition;

                // The ring grows from 0.2 to 2.5; its alpha follows (1 − n)^1.5 × 0.85, for
                // example about 0.30 halfway through.
                float ringScale = Mathf.Lerp(0.2f, 2.5f, normalized);
                shockwaveTransform.localScale = Vector3.one * ringScale;

                Color ringColor = Color.HSVToRGB(Mathf.Repeat(Time.time * 0.6f, 1f), 0.75f, 1f);
                ringColor.a = Mathf.Pow(1f - normalized, 1.5f) * 0.85f;
                shockwaveRing.color = ringColor;
            }
        }

        /// <summary>
        /// Builds a 128×128 hollow ring whose alpha peaks at 0.75 of the radius and falls off as a
        /// Gaussian; 0.05 away from the peak it is about 0.29. At 128 pixels per unit it is one
        /// world unit wide at scale 1.
        /// </summary>
        private Sprite CreateShockwaveSprite()
        {
            shockwaveTexture = new Texture2D(128, 128, TextureFormat.RGBA32, false);
            shockwaveTexture.filterMode = FilterMode.Bilinear;
            shockwaveTexture.wrapMode = TextureWrapMode.Clamp;

            Color[] pixels = new Color[128 * 128];
            Vector2 center = new Vector2(63.5f, 63.5f);
            float maxDistance = 64f;

            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    float dist = Vector2.Distance(new Vector2(x, y), center) / maxDistance;

                    // Hollow ring band.
                    float ring = Mathf.Abs(dist - 0.75f);
                    float alpha = Mathf.Exp(-ring * ring * 500f);

                    pixels[y * 128 + x] = new Color(1f, 1f, 1f, alpha);
                }
            }

            shockwaveTexture.SetPixels(pixels);
            shockwaveTexture.Apply();

            shockwaveSprite = Sprite.Create(
                shockwaveTexture,
                new Rect(0, 0, 128, 128),
                new Vector2(0.5f, 0.5f),
                128f
            );

            return shockwaveSprite;
        }

        /// <summary>
        /// Synthesizes the 0.85 s clip that UpdateBeams plays as each chime, from band-passed noise
        /// and two rising tones. A fixed seed makes it identical every time.
        /// </summary>
        private void CreateCrystalChimes()
        {
            GameObject obj = new GameObject("LastPrism_MagicalWhooshes");
            obj.transform.SetParent(transform, false);

            crystalAudio = obj.AddComponent<AudioSource>();
            crystalAudio.playOnAwake = false;
            crystalAudio.loop = false;
            crystalAudio.spatialBlend = 0f;
            crystalAudio.volume = 0.15f;

            int sampleRate = 44100;
            int samples = Mathf.RoundToInt(sampleRate * 0.85f);
            float[] data = new float[samples];

            System.Random rng = new System.Random(436);
            float noiseState = 0f;
            float darkNoiseState = 0f;

            for (int i = 0; i < samples; i++)
            {
                // normalized runs from 0 to 1 over the clip. The envelope below, sin(π·n)^1.5, is
                // zero at both ends and peaks at 0.425 s.
                float time = i / (float)sampleRate;
                float normalized = time / 0.85f;
                float tau = Mathf.PI * 2f;

                // Bell-shaped swell: quiet start, strongest at the charge moment, quiet release.
                float envelope = Mathf.Pow(Mathf.Sin(Mathf.PI * normalized), 1.5f);

                // Controlled dark air: low-passed noise minus resonant low noise.
                float white = (float)(rng.NextDouble() * 2.0 - 1.0);
                // Two one-pole low-pass filters with coefficients 0.08 and 0.006; their difference
                // keeps a mid-band noise without the deepest rumble.
                noiseState += (white - noiseState) * 0.08f;
                darkNoiseState += (white - darkNoiseState) * 0.006f;
                float darkNoise = noiseState - darkNoiseState;

                // Subtle moving magical tone.
                float airTone =
                    Mathf.Sin(tau * (130f * time + 130f * time * time)) * 0.25f;

                // A phase of f·t + k·t² has frequency f + 2k·t, so this tone rises from 390 Hz to
                // about 458 Hz, and the tone above from 130 Hz to about 351 Hz.
                float airShimmer =
                    Mathf.Sin(tau * (390f * time + 40f * time * time)) * 0.12f;

                float sample = (darkNoise * 1.7f + airTone + airShimmer) * envelope;

                data[i] = Mathf.Clamp(sample * 0.65f, -1f, 1f);
            }

            crystalChimeClip = AudioClip.Create("LastPrism_MagicalWhoosh", samples, 1, sampleRate, false);
            crystalChimeClip.SetData(data, 0);

            crystalAudio.clip = crystalChimeClip;
        }

        /// <summary>
        /// Loads the looping ambience clip from an embedded wav, starting at volume 0. If loading
        /// fails, ambienceClip stays null and both ambience paths skip their work.
        /// </summary>
        private void CreateMagicalAmbience()
        {
            GameObject ambienceObj = new GameObject("LastPrism_MagicalAmbience");
            ambienceObj.transform.SetParent(transform, false);

            ambienceAudio = ambienceObj.AddComponent<AudioSource>();
            ambienceAudio.playOnAwake = false;
            ambienceAudio.loop = true;
            ambienceAudio.spatialBlend = 0f;
            ambienceAudio.volume = 0f;

            try
            {
                ambienceClip = WavLoader.LoadEmbedded("TerrariaCards.Sounds.LastPrism_Ambience.wav");
                ambienceAudio.clip = ambienceClip;

                PrismLog.LogInfo("[Last Prism] Magical ambience loaded.");
            }
            catch (Exception e)
            {
                PrismLog.LogError("[Last Prism] Failed to load ambience: " + e);
            }
        }

        /// <summary>
        /// Runs at the start of every Update and repeats the firing test. While firing it does
        /// nothing and leaves the volume to UpdateBeams; otherwise it fades at 2 per second, so
        /// 0.25 reaches silence in 0.125 s.
        /// </summary>
        private void UpdateAmbienceFade()
        {
            if (ambienceAudio == null || ambienceClip == null)
                return;

            bool shouldFire =
                input != null &&
                data != null &&
                weaponHandler != null &&
                weaponHandler.gun != null &&
                GameManager.instance != null &&
                GameManager.instance.battleOngoing &&
                data.isPlaying &&
                !data.dead &&
                !data.isSilenced &&
                (data.view != null && data.view.IsMine ? input.shootIsPressed : networkIsFiring);

            if (shouldFire)
                return;

            ambienceFadeVolume = Mathf.MoveTowards(
                ambienceFadeVolume,
                0f,
                AmbienceFadeOutSpeed * TimeHandler.deltaTime
            );

            ambienceAudio.volume = ambienceFadeVolume;

            // Pausing instead of stopping keeps the playback position, which UpdateBeams then
            // resumes with UnPause.
            if (ambienceFadeVolume <= 0.001f && ambienceAudio.isPlaying)
                ambienceAudio.Pause();
        }
    
        /// <summary>
        /// These textures, sprites, clips and materials were created in code. They are not part
        /// of any child object, so they must be destroyed by hand to be freed.
        /// </summary>
        private void OnDestroy()
        {
            if (beamMaterial != null) Destroy(beamMaterial);
            if (coreBeamMaterial != null) Destroy(coreBeamMaterial);
            // The hum, surge and chime clips were made with AudioClip.Create, and the shatter and
            // ambience clips came from WavLoader; all are destroyed here along with both materials
            // and both generated textures and sprites.
            if (prismSound != null) Destroy(prismSound);
            if (muzzleGlowSprite != null) Destroy(muzzleGlowSprite);
            if (muzzleGlowTexture != null) Destroy(muzzleGlowTexture);
            if (shockwaveSprite != null) Destroy(shockwaveSprite);
            if (shockwaveTexture != null) Destroy(shockwaveTexture);
            if (crystalChimeClip != null)
            {
                Destroy(crystalChimeClip);
                crystalChimeClip = null;
            }
            if (shatterClip != null)
            {
                Destroy(shatterClip);
                shatterClip = null;
            }
            if (ambienceClip != null)
            {
                Destroy(ambienceClip);
                ambienceClip = null;
            }
            if (surgeClip != null)
            {
                Destroy(surgeClip);
                surgeClip = null;
            }
        }
    
    }
}
