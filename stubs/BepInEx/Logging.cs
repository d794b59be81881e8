// Stand-in for BepInEx's logging: a log source writes "[Level:Source] message" to the console.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }

        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public void LogInfo(object data) => Write("Info", data);

        public void LogError(object data) => Write("Error", data);

        /// <summary>
        /// Prints directly; BepInEx instead passes entries to registered log listeners.
        /// </summary>
        private void Write(string level, object data) => Console.WriteLine($"[{level,-5}:{SourceName}] {data}");
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}
