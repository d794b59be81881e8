// Stand-in for the Unity engine's player loop. Not part of Unity's API: the host's part (the
// example, the tests) calls RunFrame to run one frame and ClearScene to drop the scene.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> liveObjects = new List<GameObject>();
        private static readonly List<Object> pendingDestroys = new List<Object>();
        private static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();

        internal static void Register(GameObject gameObject) => liveObjects.Add(gameObject);

        internal static void Unregister(GameObject gameObject) => liveObjects.Remove(gameObject);

        internal static GameObject[] LiveObjects() => liveObjects.ToArray();

        internal static void ScheduleDestroy(Object obj)
        {
            if (!pendingDestroys.Contains(obj))
                pendingDestroys.Add(obj);
        }

        internal static MethodInfo FindMessage(Type type, string message)
        {
            string key = type.FullName + "." + message;
            if (messages.TryGetValue(key, out MethodInfo cached))
                return cached;
            MethodInfo found = null;
            for (Type current = type; current != null && found == null; current = current.BaseType)
                found = current.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            messages[key] = found;
            return found;
        }

        /// <summary>Runs one frame: Start once, then Update and LateUpdate on active, enabled behaviours, then the pending destroys.</summary>
        public static void RunFrame(float deltaTime)
        {
            // Time.unscaledDeltaTime always equals deltaTime here and Time.realtimeSinceStartup
            // advances by the frame's deltaTime, unlike Unity, where deltaTime is scaled by
            // Time.timeScale and realtimeSinceStartup follows the real clock; a frame run with
            // deltaTime 0.5 adds 0.5 to both clocks, however long it took.
            Time.deltaTime = deltaTime;
            Time.unscaledDeltaTime = deltaTime;
            Time.time += deltaTime;
            Time.realtimeSinceStartup += deltaTime;

            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject gameObject in LiveObjects())
            {
                foreach (Component component in gameObject.components)
                {
                    if (component is MonoBehaviour behaviour)
                        behaviours.Add(behaviour);
                }
            }

            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Runs(behaviour))
                    behaviour.RunStartOnce();
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Runs(behaviour))
                    behaviour.SendMessageByName("Update");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (Runs(behaviour))
                    behaviour.SendMessageByName("LateUpdate");
            }
            DestroyPending();
        }

        private static bool Runs(MonoBehaviour behaviour)
        {
            return !behaviour.destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        private static void DestroyPending()
        {
            while (pendingDestroys.Count > 0)
            {
                Object[] batch = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object obj in batch)
                    obj.DestroyNow();
            }
        }

        /// <summary>Destroys every object that was not kept with DontDestroyOnLoad, as a scene change does.</summary>
        public static void ClearScene()
        {
            foreach (GameObject gameObject in LiveObjects())
            {
                if (gameObject.transform.parent == null && !gameObject.keptOnLoad)
                    gameObject.DestroyNow();
            }
            DestroyPending();
        }
    }
}
