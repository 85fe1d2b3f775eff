// Stand-in for the Unity engine's Debug, its logger and LogType (UnityEngine): writes to the console,
// honouring Debug.unityLogger.logEnabled.
using System;

namespace UnityEngine
{
    public class Logger
    {
        public bool logEnabled { get; set; } = true;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static Logger unityLogger { get; } = new Logger();

        static void Write(string kind, object message, LogType type = LogType.Log, string stackTrace = "")
        {
            if (!unityLogger.logEnabled) return;
            if (kind == null) Console.WriteLine(message);
            else Console.Error.WriteLine(kind + ": " + message);
            Application.RaiseLogMessage(message is Exception e ? e.GetType().Name + ": " + e.Message : message?.ToString(), stackTrace, type);
        }

        public static void Log(object message) => Write(null, message);
        /// <summary>
        /// The context object is ignored in this stub, unlike Unity, which uses it to link the
        /// console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) => Write(null, message);
        public static void LogFormat(string format, params object[] args) => Write(null, string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning", message, LogType.Warning);
        public static void LogWarningFormat(string format, params object[] args) => Write("Warning", string.Format(format, args), LogType.Warning);
        public static void LogError(object message) => Write("Error", message, LogType.Error);
        public static void LogErrorFormat(string format, params object[] args) => Write("Error", string.Format(format, args), LogType.Error);

        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context)
        {
            EngineLoop.Exceptions.Add(exception);
            Write("Exception", exception, LogType.Exception, exception.StackTrace);
        }
    }
}
