// Stand-in for the Unity engine: Debug (to the console, raising Application.logMessageReceived),
// LogType, StackTraceLogType and UnityEngine.Assertions.Assert.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public enum StackTraceLogType
	{
		None = 0,
		ScriptOnly = 1,
		Full = 2
	}

	public class Debug
	{
		/// <summary>
		/// This is always true here; in Unity it is true in the editor and in development builds,
		/// and false in a release player.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Write(LogType.Log, message); }
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }
		public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args)); }

		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }
		public static void LogWarningFormat(Object context, string format, params object[] args) { Write(LogType.Warning, string.Format(format, args)); }

		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }
		public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args)); }

		public static void LogException(Exception exception) { LogException(exception, null); }

		public static void LogException(Exception exception, Object context)
		{
			string message = exception == null ? "null" : exception.GetType().Name + ": " + exception.Message;
			Write(LogType.Exception, message, exception != null ? exception.ToString() : "");
		}

		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
		public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, message); }

		/// <summary>
		/// Unity pauses the editor here; this only logs a line and the frame loop goes on.
		/// </summary>
		public static void Break() { Write(LogType.Log, "Debug.Break"); }

		static void Write(LogType type, object message)
		{
			// A plain log passes an empty stack trace here, where Unity by default hands its
			// script stack trace to the log handlers.
			Write(type, message, type == LogType.Log ? "" : Environment.StackTrace);
		}

		static readonly object s_Lock = new object();

		internal static void Write(LogType type, object message, string stackTrace)
		{
			string text = message == null ? "Null" : message.ToString();
			lock (s_Lock)
			{
				if (type == LogType.Log) Console.Out.WriteLine(text);
				else Console.Out.WriteLine(type + ": " + (type == LogType.Exception ? stackTrace : text));
				Console.Out.Flush();
			}
			Application.RaiseLog(text, stackTrace, type);
		}
	}
}

namespace UnityEngine.Assertions
{
	public class AssertionException : Exception
	{
		public AssertionException(string message, string userMessage) : base(userMessage != null ? userMessage + "\n" + message : message) { }
	}

	// An assertion that fails is logged (the engine's default, raiseExceptions off).
	public static class Assert
	{
		public static bool raiseExceptions { get; set; }

		static void Fail(string message, string userMessage)
		{
			if (raiseExceptions) throw new AssertionException(message, userMessage);
			Debug.Write(LogType.Assert, (userMessage != null ? userMessage + "\n" : "") + message, Environment.StackTrace);
		}

		public static void IsTrue(bool condition) { IsTrue(condition, null); }
		public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
	}
}
