// Stand-in for Unity's Time, Debug, Input and Camera. Time is advanced by EngineLoop.RunFrame;
// Debug writes to the console; Input.mousePosition is set by the host.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime;
        public static float unscaledDeltaTime;
        public static float time;
        public static float realtimeSinceStartup;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.WriteLine(message);
    }

    public static class Input
    {
        public static Vector3 mousePosition;
    }

    public class Camera : Behaviour
    {
        /// <summary>With no screen, a screen point is taken as the world point itself.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
    }
}
