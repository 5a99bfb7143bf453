/*
 * Global static switches for cheats, logging, analytics, crash reporting, servers and debug UI.
 * Init sets all of them at once from a build-settings mode. Each of the four setup methods assigns
 * the flags and then applies one stack trace mode to every Unity log type. Any mode other than
 * debug, bot or debugWithoutLogs gets the release setup. Until Init runs, every bool is false and
 * the environment is "release".
 */
using System;
using UnityEngine;

[Serializable]
public static class DebugModel
{
    /// <summary>
    /// Stays "release" in the release setup and becomes "dev" in the other three setups.
    /// </summary>
    public static string CrashReporterEnvironment = "release";

    public static bool UnlockLobbyLevels;

    public static bool DisableHints;

    public static bool UnlockBoosters;

    public static bool IsInGameAdaptivityWarningPopupDisplay;

    public static bool IsInGameAdaptivityLogging;
    public static bool EnableTimeScaleView;

    public static bool DisableInGameAutoComplete;

    public static bool DisableAnalytics;

    public static bool DisableCrashReporter;

    public static bool EnableUnityLogs;
    public static bool EnableUnityLogWarnings;
    public static bool EnableUnityLogErrors;

    public static bool IsDrawWinConditionProgressView;

    public static bool AllowDebugBoosters;

    /// <summary>
    /// Only the non-release setups reset this to 0. The release setup leaves it as it was.
    /// </summary>
    public static int currentInGameVersion;
    
    public static bool UseDebugServer;
    public static bool LogNetworkErrors;
    public static bool ShowDebugUI;
    public static bool allowDebugTools;

    /// <summary>
    /// The default branch covers release and any other enum value.
    /// </summary>
    public static void Init(CustomBuildSettings.DebugModelSettings s)
    {
        switch (s)
        {
            case CustomBuildSettings.DebugModelSettings.debug:
                SetupDebugSettings();
                break;
            case CustomBuildSettings.DebugModelSettings.bot:
                SetupBotSettings();
                break;
            case CustomBuildSettings.DebugModelSettings.debugWithoutLogs:
                SetupDebugLoglessSettings();
                break;
            default: //release
                SetupReleaseSettings();
                break;
        }
    }

    /// <summary>
    /// Turns every feature off and disables stack traces for all log types. Hints and auto-complete
    /// are left on, since their flags are the Disable ones.
    /// </summary>
    private static void SetupReleaseSettings()
    {
        UnlockLobbyLevels = false;
        DisableHints = false;

        UnlockBoosters = false;
        IsInGameAdaptivityWarningPopupDisplay = false;
        IsInGameAdaptivityLogging = false;

        EnableTimeScaleView = false;
        DisableInGameAutoComplete = false;

        DisableAnalytics = false;
        DisableCrashReporter = false;
        CrashReporterEnvironment = "release";

        EnableUnityLogs = false;
        EnableUnityLogWarnings = false;
        EnableUnityLogErrors = false;

        IsDrawWinConditionProgressView = false;
        AllowDebugBoosters = false;

        UseDebugServer = false;
        LogNetworkErrors = false;
        ShowDebugUI = false;
        allowDebugTools = false;

        SetStackTraceMode(StackTraceLogType.None);
    }

    /// <summary>
    /// Full debug setup: unlocked levels and boosters, all Unity logs, network error logging, the
    /// debug server and debug UI, and script-only stack traces.
    /// </summary>
    private static void SetupDebugSettings()
    {
        UnityEngine.Debug.Log("Setting up debug settings");
        UnlockLobbyLevels = true;
        DisableHints = false;

        UnlockBoosters = true;
        EnableUnityLogs = true;
        EnableUnityLogWarnings = true;
        EnableUnityLogErrors = true;

        IsInGameAdaptivityWarningPopupDisplay = false;
        IsInGameAdaptivityLogging = true;
        EnableTimeScaleView = false;
        DisableInGameAutoComplete = false;

        DisableAnalytics = false;
        DisableCrashReporter = false;
        CrashReporterEnvironment = "dev";

        IsDrawWinConditionProgressView = true;

        currentInGameVersion = 0;

        AllowDebugBoosters = true;

        UseDebugServer = true;
        LogNetworkErrors = true;
        ShowDebugUI = true;
        allowDebugTools = true;
        SetStackTraceMode(StackTraceLogType.ScriptOnly);
    }

    /// <summary>
    /// The same as the debug setup, except that Unity logs, adaptivity logging and network error
    /// logging are all off.
    /// </summary>
    private static void SetupDebugLoglessSettings()
    {
        UnityEngine.Debug.Log("Setting up debug without log settings");
        UnlockLobbyLevels = true;
        DisableHints = false;

        UnlockBoosters = true;
        EnableUnityLogs = false;
        EnableUnityLogWarnings = false;
        EnableUnityLogErrors = false;

        IsInGameAdaptivityWarningPopupDisplay = false;
        IsInGameAdaptivityLogging = false;
        EnableTimeScaleView = false;
        DisableInGameAutoComplete = false;

        DisableAnalytics = false;
        DisableCrashReporter = false;
        CrashReporterEnvironment = "dev";

        IsDrawWinConditionProgressView = true;

        currentInGameVersion = 0;

        AllowDebugBoosters = true;

        UseDebugServer = true;
        LogNetworkErrors = false;
        ShowDebugUI = true;
        allowDebugTools = true;

        SetStackTraceMode(StackTraceLogType.ScriptOnly);
    }

    /// <summary>
    /// The bot setup turns off hints, auto-complete, analytics and the crash reporter, and turns on
    /// the time-scale view. Debug tools are off while the debug UI stays on.
    /// </summary>
    private static void SetupBotSettings()
    {
        UnityEngine.Debug.Log("Setting up bot settings");
        UnlockLobbyLevels = true;
        DisableHints = true;

        UnlockBoosters = true;
        EnableUnityLogs = true;
        EnableUnityLogWarnings = true;
        EnableUnityLogErrors = true;

        IsInGameAdaptivityWarningPopupDisplay = false;
        IsInGameAdaptivityLogging = true;
        EnableTimeScaleView = true;
        DisableInGameAutoComplete = true;

        DisableAnalytics = true;
        DisableCrashReporter = true;
        CrashReporterEnvironment = "dev";

        IsDrawWinConditionProgressView = true;

        currentInGameVersion = 0;

        AllowDebugBoosters = true;
        UseDebugServer = true;
        LogNetworkErrors = true;
        ShowDebugUI = true;
        allowDebugTools = false;

        SetStackTraceMode(StackTraceLogType.ScriptOnly);
    }

    /// <summary>
    /// Applies the same mode to every LogType value, so errors, asserts, warnings, logs and
    /// exceptions all change together.
    /// </summary>
    private static void SetStackTraceMode(StackTraceLogType logType)
    {
        foreach (LogType lt in Enum.GetValues(typeof(LogType)))
            UnityEngine.Application.SetStackTraceLogType(lt, logType);
    }
}
