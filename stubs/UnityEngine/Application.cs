// Stand-in for the Unity engine: Application, the desktop editor player (folders set by Engine.Init,
// Quit ends the frame loop, OpenURL only logs, log events raised by Debug: logMessageReceived only for
// messages of the main thread, the one that runs the frames, as in Unity), with NetworkReachability
// and ThreadPriority.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2
	}

	public enum ThreadPriority
	{
		Low = 0,
		BelowNormal = 1,
		Normal = 2,
		High = 4
	}

	public class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public delegate void LowMemoryCallback();

		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

		static string s_DataPath = "";
		static string s_PersistentDataPath = "";
		static int s_MainThreadId;

		public static event LogCallback logMessageReceived;

		public static event LogCallback logMessageReceivedThreaded;

		public static event LowMemoryCallback lowMemory;

		internal static void SetFolders(string dataPath, string persistentDataPath)
		{
			s_DataPath = Path.GetFullPath(dataPath).Replace('\\', '/');
			s_PersistentDataPath = Path.GetFullPath(persistentDataPath).Replace('\\', '/');
			MarkMainThread();
			Directory.CreateDirectory(s_PersistentDataPath);
			lowMemory = null;
		}

		internal static void MarkMainThread()
		{
			s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback threaded = logMessageReceivedThreaded;
			LogCallback handler = Thread.CurrentThread.ManagedThreadId == s_MainThreadId ? logMessageReceived : null;
			try
			{
				if (threaded != null) threaded(condition, stackTrace, type);
				if (handler != null) handler(condition, stackTrace, type);
			}
			catch (Exception e)
			{
				Console.Out.WriteLine("Exception in a log handler: " + e);
			}
		}

		public static string dataPath { get { return s_DataPath; } }

		public static string streamingAssetsPath { get { return s_DataPath + "/StreamingAssets"; } }

		public static string persistentDataPath { get { return s_PersistentDataPath; } }

		public static string temporaryCachePath
		{
			get
			{
				// Unity's temporary cache lies in the system's temp area, apart from
				// persistentDataPath. Here it is a Cache folder inside persistentDataPath, created
				// on every read.
				string path = s_PersistentDataPath + "/Cache";
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static RuntimePlatform platform
		{
			// Any OS other than Windows is reported as LinuxEditor, macOS included, where Unity's
			// editor reports OSXEditor.
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT ? RuntimePlatform.WindowsEditor : RuntimePlatform.LinuxEditor; }
		}

		public static bool isEditor { get { return true; } }

		public static bool isPlaying { get { return true; } }

		/// <summary>
		/// The version, the product name and so the identifier are fixed here, where Unity takes
		/// them from the project's player settings.
		/// </summary>
		public static string version { get { return "1.0"; } }

		public static string productName { get { return "Game"; } }

		public static string identifier { get { return "com.DefaultCompany." + productName; } }

		public static int targetFrameRate { get; set; } = -1;

		public static bool runInBackground { get; set; } = true;

		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		// The build index of the active scene.
		public static int loadedLevel { get { return SceneManager.GetActiveScene().buildIndex; } }

		// This machine's network: reachable when some interface other than loopback is up.
		public static NetworkReachability internetReachability
		{
			get
			{
				try
				{
					foreach (System.Net.NetworkInformation.NetworkInterface ni in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
						if (ni.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up
							&& ni.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback)
							return NetworkReachability.ReachableViaLocalAreaNetwork;
				}
				catch (System.Net.NetworkInformation.NetworkInformationException) { }
				return NetworkReachability.NotReachable;
			}
		}

		// The language of the machine's UI culture, by its English name.
		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo culture = CultureInfo.CurrentUICulture;
				if (culture.Name == "zh-CN" || culture.Name == "zh-SG" || culture.Name == "zh-Hans") return SystemLanguage.ChineseSimplified;
				if (culture.Name == "zh-TW" || culture.Name == "zh-HK" || culture.Name == "zh-Hant") return SystemLanguage.ChineseTraditional;
				while (!culture.IsNeutralCulture && culture.Parent != null && culture.Parent != CultureInfo.InvariantCulture) culture = culture.Parent;
				string n = culture.EnglishName;
				int paren = n.IndexOf(" (", StringComparison.Ordinal);
				if (paren >= 0) n = n.Substring(0, paren);
				SystemLanguage lang;
				if (n == "Norwegian Bokmål") return SystemLanguage.Norwegian;
				return Enum.TryParse(n, out lang) ? lang : SystemLanguage.Unknown;
			}
		}

		static readonly StackTraceLogType[] s_StackTraceLogTypes = { StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly, StackTraceLogType.ScriptOnly };

		public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { s_StackTraceLogTypes[(int)logType] = stackTraceType; }

		// Ends the frame loop after the current frame (OnApplicationQuit is sent then).
		public static void Quit() { Engine.QuitRequested = true; }

		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		// There is no advertising id on the desktop player: the request is refused.
		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) { return false; }
	}
}
