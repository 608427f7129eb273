// Stand-in for UnityEngine (Unity 4.6 API): Debug, printed to stdout and passed to Application's log callback.
using System;

namespace UnityEngine
{
    public sealed class Debug
    {
        public static void Log(object message)
        {
            Write(LogType.Log, message == null ? "Null" : message.ToString(), "");
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message == null ? "Null" : message.ToString(), "");
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message == null ? "Null" : message.ToString(), Environment.StackTrace);
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        static void Write(LogType type, string message, string stackTrace)
        {
            // Unity writes log entries to its console and log file; this stub prints them to
            // standard output instead.
            Console.WriteLine("[" + type + "] " + message);
            if (type == LogType.Exception)
                Console.WriteLine(stackTrace);
            Application.LogCallback handler = Application.logHandler;
            if (handler != null)
                handler(message, stackTrace, type);
        }
    }
}
