// Stand-in for UnityEngine.Debug (the engine is not available here): writes to the console and keeps
// the lines in Host.Log.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        private static void Write(string level, object message)
        {
            string line = level + (message?.ToString() ?? "Null");
            Host.Log.Add(line);
            if (Host.EchoLog)
            {
                Console.WriteLine(line);
            }
        }

        public static void Log(object message) => Write("", message);

        /// <summary>
        /// The context overloads ignore context here; in Unity it links the console entry to that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) => Write("", message);

        public static void LogWarning(object message) => Write("Warning: ", message);

        public static void LogWarning(object message, Object context) => Write("Warning: ", message);

        public static void LogError(object message) => Write("Error: ", message);

        public static void LogError(object message, Object context) => Write("Error: ", message);

        public static void LogException(Exception exception) => Write("Exception: ", exception);
    }
}
