// Stand-in for Unity's Debug and its logger (UnityEngine): every log line goes to standard error and to
// Application.logMessageReceived, unless Debug.unityLogger.logEnabled is off.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    sealed class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        public static ILogger unityLogger { get; } = new Logger();
        /// <summary>
        /// This is always false in this stub; Unity reports true in the Editor and in development
        /// builds.
        /// </summary>
        public static bool isDebugBuild => false;

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context object is ignored here and in the other overloads that take one; Unity uses
        /// it to tie the console entry to that object.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception.GetType().FullName + ": " + exception.Message, exception.StackTrace);
        public static void LogException(Exception exception, Object context) => LogException(exception);

        // An exception the host caught in a message or coroutine: logged as Unity logs it, and always shown on
        // standard error, also while the game has turned logging off.
        internal static void HostException(Exception e)
        {
            if (unityLogger.logEnabled) LogException(e);
            else Console.Error.WriteLine("Exception: " + e);
        }

        static void Write(LogType type, object message, string stackTrace = "")
        {
            if (!unityLogger.logEnabled) return;
            var text = message?.ToString() ?? "Null";
            Console.Error.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            if (type == LogType.Exception) Console.Error.WriteLine(stackTrace);
            Application.RaiseLog(text, stackTrace ?? "", type);
        }
    }
}
