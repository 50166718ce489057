/*
 * Captures every Unity log message into an in-memory list, capped at 50 entries. When the platform
 * enables it, messages are also appended to playerlog.txt under the persistent data path. Init
 * deletes the previous file, subscribes HandleLog and writes a start marker. OnDestroy
 * unsubscribes.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class WanderlustLogger : MonoSingleton<WanderlustLogger>
{
    const int MAX_LOG_ERRORS = 30;
    const int MAX_LOG_ENTRIES = 50;

    internal struct LogEntry
    {
        public string log;
        public string stack;
        public LogType logType;
    }

    string logPath;

    void HandleLog(string logString, string stackTrace, LogType type)
    {
        var logEntry = new LogEntry()
        {
            log = logString,
            stack = stackTrace,
            logType = type
        };
        logEntries.Add(logEntry);

        // Past 50 entries, one entry is removed: the first Error among the first 31 entries, or
        // index 0 if none is found there.
        if (logEntries.Count > MAX_LOG_ENTRIES)
        {
            int idx = 0;
            while (logEntries[idx].logType != LogType.Error)
            {
                idx++;
                if (idx > MAX_LOG_ERRORS)
                {
                    idx = 0;
                    break;
                }
            }
            logEntries.RemoveAt(idx);
        }

        if (WanderlustPlatform.logToFile)
        {
            // With file logging on, errors are written only in debug or before settings load,
            // while all other types are always written.
            if (type != LogType.Error || WanderlustDebugParadise.allowDebug || !MonoSingleton<Settings>.Instance.SettingsLoaded)
            {
                File.AppendAllText(logPath, logString + "\n");
                File.AppendAllText(logPath, stackTrace + "\n");
            }
        }
    }

    public override void Init()
    {
        base.Init();
        logPath = Path.Combine(Application.persistentDataPath, "playerlog.txt");
        if (WanderlustPlatform.logToFile)
            File.Delete(logPath);
        Debug.unityLogger.logEnabled = true;
        Application.logMessageReceived += HandleLog;
        if (WanderlustPlatform.logToFile)
            File.AppendAllText(logPath, "WanderlustLogger.Init executing.\n");
        Debug.Log("[WanderlustLogger initialized]");
    }

    void OnDestroy()
    {
        Application.logMessageReceived -= HandleLog;
    }

    internal List<LogEntry> logEntries = new List<LogEntry>();
}
