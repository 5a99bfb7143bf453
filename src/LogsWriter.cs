using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Writes the log of this run, from every thread, into its own file log_yyyy-MM-dd_HH-mm-ss.txt
/// under the persistent data path, where the support mail (EMailHelper) picks up the log*.txt
/// files. The files of the last few runs are kept, older ones are deleted.
/// </summary>
public class LogsWriter
{
    private const int KEPT_FILES = 3;

    private readonly object fileLock = new object();
    private readonly StreamWriter writer;

    public LogsWriter()
    {
        string folder = PersistentDataPathProvider.persistentDataPath;
        string[] oldFiles = Directory.GetFiles(folder, "log_*.txt");
        // Names sort by date; with this run's file added, KEPT_FILES remain.
        Array.Sort(oldFiles);
        for (int i = 0; i < oldFiles.Length - (KEPT_FILES - 1); i++)
        {
            File.Delete(oldFiles[i]);
        }

        // Shared for reading, so that the support mail can copy the file of this run.
        var file = new FileStream(folder + "/log_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".txt", FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
        writer = new StreamWriter(file);
        writer.AutoFlush = true;

        Application.logMessageReceivedThreaded += OnLogMessageReceived;
        // With the engine's log off, DebugConsole hands its messages over by this event.
        DebugConsole.LogMessageReceivedThreaded += OnLogMessageReceived;
    }

    /// <summary>
    /// The stack trace is written for errors, asserts and exceptions only.
    /// </summary>
    private void OnLogMessageReceived(string condition, string stackTrace, LogType type)
    {
        lock (fileLock)
        {
            writer.WriteLine("{0:HH:mm:ss.fff} {1}: {2}", DateTime.Now, type, condition);
            if (type != LogType.Log && type != LogType.Warning && !string.IsNullOrEmpty(stackTrace))
            {
                writer.WriteLine(stackTrace);
            }
        }
    }
}
