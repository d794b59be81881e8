/*
 * Builds every test on static engine, network and input state, so the assembly turns off test
 * parallelization to stop tests from sharing that state at the same time. The plugin loads lazily
 * on first use, and NewScene resets network flags, raised events, mouse input and the game manager
 * before each test. Tests then create players, walls and card picks through these helpers. They
 * move time with Run in whole frames, or call Hit to give a projectile its hit directly.
 */
using System.Linq;
using Photon.Pun;
using UnboundLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TerrariaCards.Tests
{
    /// <summary>
    /// Plays the host's part: loads the real plugin once as BepInEx would, then gives each test a
    /// fresh scene with a battle running, and spawns, picks and runs frames through the stand-ins.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// Default frame length: 1/60 s.
        /// </summary>
        public const float Frame = 1f / 60f;

        private static GameObject pluginObject;

        public static GameObject PluginObject
        {
            get
            {
                Load();
                return pluginObject;
            }
        }

        private static void Load()
        {
            // The field is static, so the plugin is created once for the whole test run, not once
            // per test class.
            if (pluginObject != null)
                return;
            pluginObject = new GameObject("BepInEx_Manager");
            // DontDestroyOnLoad marks the object to be kept across scene changes, which the
            // once-only load needs.
            Object.DontDestroyOnLoad(pluginObject);
            pluginObject.AddComponent<Plugin>();
            // Runs one frame so the plugin has been through a frame before any test picks a card.
            EngineLoop.RunFrame(Frame);
        }

        public static void NewScene()
        {
            Load();
            EngineLoop.ClearScene();
            PhotonNetwork.InRoom = false;
            PhotonNetwork.OfflineMode = false;
            // Matches Spawn's default ownerActorNr of 1, so players are local unless a test gives
            // another owner.
            PhotonNetwork.LocalActorNumber = 1;
            PhotonNetwork.RaisedEvents.Clear();
            Input.mousePosition = Vector3.zero;
            // Starts with the battle running; the cursed burn, for one, stops when this is false.
            new GameObject("GameManager").AddComponent<GameManager>().battleOngoing = true;
        }

        /// <summary>
        /// Single throws when no card, or more than one card, has the title.
        /// </summary>
        public static CardInfo Card(string title) => CardRegistry.Cards.Single(card => card.cardName == title);

        public static void Pick(Player player, string title) => Card(title).GetComponent<ApplyCardStats>().Pick(player);

        public static Player Spawn(int teamID, int viewID, float x = 0f, float y = 0f, int ownerActorNr = 1)
        {
            // The view ID is how network events name the player; ownerActorNr chooses which client
            // owns it.
            Player player = Player.Spawn(teamID, viewID, ownerActorNr);
            player.transform.position = new Vector3(x, y, 0f);
            return player;
        }

        public static Gun GunOf(Player player) => player.GetComponent<WeaponHandler>().gun;

        public static void Aim(Player player, Vector3 direction) =>
            GunOf(player).shootPosition.rotation = Quaternion.LookRotation(direction, Vector3.forward);

        public static GameObject Wall(float x, float y, float width, float height)
        {
            GameObject wall = new GameObject("Wall");
            wall.transform.position = new Vector3(x, y, 0f);
            // A BoxCollider2D makes the wall visible to Physics2D.RaycastAll. With scale one, its
            // size is in world units.
            wall.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
            return wall;
        }

        public static void Run(float seconds, float frame = Frame)
        {
            // Rounds to whole frames. For example, Run(0.1f) gives 6 frames, Run(0.04f, 0.02f)
            // gives 2, and anything under half a frame gives none.
            int frames = Mathf.RoundToInt(seconds / frame);
            for (int i = 0; i < frames; i++)
                EngineLoop.RunFrame(frame);
        }

        /// <summary>
        /// Calls ProjectileHit.Hit directly with the given point, normal and struck transform. No
        /// movement or raycast decides the hit.
        /// </summary>
        public static void Hit(GameObject bullet, Vector2 point, Vector2 normal, Transform struck) =>
            bullet.GetComponent<ProjectileHit>().Hit(new HitInfo { point = point, normal = normal, transform = struck });
    }
}
