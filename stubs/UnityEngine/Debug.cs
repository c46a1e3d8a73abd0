// Stand-in for the Unity engine: Debug, the console log; each call prints one line to standard output.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Write("Exception", $"{exception.GetType().Name}: {exception.Message}");

        private static void Write(string level, object message)
        {
            string text = (message?.ToString() ?? "Null").Replace("\r\n", " | ").Replace("\n", " | ").Replace("\r", " | ");
            Console.Out.WriteLine($"[{level}] {text}");
        }
    }
}
