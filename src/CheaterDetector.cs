/// <summary>
/// Marks a player caught cheating: the flag is a PlayerPrefs key, which the debug indicator checks.
/// </summary>
public static class CheaterDetector
{
    public const string CheaterDetectedPrefsKey = "CheaterDetected";
}
