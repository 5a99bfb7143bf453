using System;
using UnityEngine;

/// <summary>
/// Утилити класс для логгирования и вывода ошибок в Unity консоль и/или кастомную консоль в игре.
/// </summary>
public static class DebugConsole
{
    /// <summary>
    /// Событие лога из треда (запроса на сервер).
    /// Тред изменяется в зависимости от типа запроса.
    /// </summary>
    public static event Action<string, string, LogType> LogMessageReceivedThreaded;

    /// <summary>
    /// Вывод сообщения с указанием имени класса.
    /// </summary>
    /// <param name="className">Имя класса</param>
    /// <param name="msg">Сообщение</param>
    /// <param name="logType">Тип сообщения</param>
    /// <param name="onlyUnityConsole">Выводить ли только в Unity консоль</param>
    public static void Log(string className, string msg, LogType logType = LogType.Log, bool onlyUnityConsole = false)
    {
        // When Unity logging is on for this type, the message goes to Unity and returns, and the
        // in-game console does not get it. The in-game event fires only when that Unity log type
        // is off.
        switch (logType)
        {
            default:
                if (DebugModel.EnableUnityLogs)
                {
                    Debug.Log(className + "::" + msg);
                    return;
                }
                break;

            case LogType.Warning:
                if (DebugModel.EnableUnityLogWarnings)
                {
                    Debug.LogWarning(className + "::" + msg);
                    return;
                }
                break;

            // Errors and exceptions share one flag. Other types, such as Assert, fall into
            // default.
            case LogType.Error:

            case LogType.Exception:
                if (DebugModel.EnableUnityLogErrors)
                {
                    Debug.LogError(className + "::" + msg);
                    return;
                }
                break;
        }

        if (!onlyUnityConsole && LogMessageReceivedThreaded != null)
        {
            LogMessageReceivedThreaded(msg, className, logType);
        }
    }

    /// <summary>
    /// Вывод сообщения.
    /// </summary>
    /// <param name="msg">Сообщение</param>
    public static void Log(string msg)
    {
        // This picks the (msg, logType, onlyUnityConsole) overload, which logs with an empty class
        // name.
        Log(msg, LogType.Log);
    }

    /// <summary>
    /// Вывод сообщения.
    /// </summary>
    /// <param name="msg">Сообщение</param>
    /// <param name="logType">Тип сообщения</param>
    /// <param name="onlyUnityConsole">Выводить ли только в Unity консоль</param>
    public static void Log(string msg, LogType logType = LogType.Log, bool onlyUnityConsole = false)
    {
        Log(string.Empty, msg, logType, onlyUnityConsole);
    }

    /// <summary>
    /// Вывод ошибки.
    /// </summary>
    /// <param name="ex">Исключение, вызвавшее ошибку</param>
    /// <param name="onlyUnityConsole">Выводить ли только в Unity консоль</param>
    /// <param name="logContext">Объект, связанный с логом (для отображения только при его выделении)</param>
    /// <param name="logType">Тип сообщения</param>
    public static void Log(Exception ex, bool onlyUnityConsole = false, UnityEngine.Object logContext = null, LogType logType = LogType.Exception)
    {
        Exception ex1;
        try
        {
            // The exception is wrapped with the current stack trace, since one that was never
            // thrown has none. If wrapping fails, the original is logged.
            ex1 = new WriteableStackTraceException(ex.Message, ex, Environment.StackTrace);
        }
        catch (Exception)
        {
            ex1 = ex;
        }

        if (DebugModel.EnableUnityLogErrors)
        {
            Debug.LogException(ex1, logContext);
            return;
        }

        if (!onlyUnityConsole && LogMessageReceivedThreaded != null)
        {
            // Here the event gets Source as its first argument and the message with the stack as
            // its second, which is the reverse of the string overloads.
            LogMessageReceivedThreaded(ex1.Source, ex1.Message + " :: " + ex1.StackTrace, logType);
        }
    }

    /// <summary>
    /// Вывод сообщения.
    /// </summary>
    /// <param name="msg">Сообщение</param>
    /// <param name="logContext">Объект, связанный с логом (для отображения только при его выделении)</param>
    /// <param name="logType">Тип сообщения</param>
    /// <param name="onlyUnityConsole">Выводить ли только в Unity консоль</param>
    public static void Log(string msg, UnityEngine.Object logContext, LogType logType = LogType.Log, bool onlyUnityConsole = false)
    {
        switch (logType)
        {
            default:
                if (DebugModel.EnableUnityLogs)
                {
                    // logContext must not be null, because its name is read in every branch.
                    Debug.Log(logContext.name + "::" + msg, logContext);
                    return;
                }
                break;

            case LogType.Warning:
                if (DebugModel.EnableUnityLogWarnings)
                {
                    Debug.LogWarning(logContext.name + "::" + msg, logContext);
                    return;
                }
                break;

            case LogType.Error:
            case LogType.Exception:
                if (DebugModel.EnableUnityLogErrors)
                {
                    Debug.LogError(logContext.name + "::" + msg, logContext);
                    return;
                }
                break;
        }
        if (!onlyUnityConsole && LogMessageReceivedThreaded != null)
        {
            LogMessageReceivedThreaded(msg, logContext.name, logType);
        }
    }
}
