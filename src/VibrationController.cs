/*
 * Vibrates the device in repeated pulses when the vibration setting is on.
 */
using System.Collections;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;
using Assets.scripts.gameModules.gameSettings;
using UnityEngine;

public class VibrationController
{
    public static void Vibrate(float time)
    {
        GameSettings gameSettings = ComponentProvider.GetProviderComponent(typeof(GameSettings)) as GameSettings;
        // Requests shorter than one second, or a missing settings object, produce no vibration.
        if (gameSettings != null && gameSettings.vibration && time >= 1f)
        {
            // The coroutine is run through CoroutineRunner because this static class has no
            // MonoBehaviour of its own.
            CoroutineRunner.Instance.RunCoroutine(Vibration(time));
        }
    }

    private static IEnumerator Vibration(float time)
    {
        float newTime = 0f;
        float fractionalPart = newTime - (newTime - 1f);

        Handheld.Vibrate();
        if (fractionalPart < 1f)
        {
            yield return new WaitForSeconds(fractionalPart);
            Handheld.Vibrate();
        }

        time -= fractionalPart;

        // Pulses every 0.5 seconds, adding 0.5 to newTime each time, until newTime reaches the
        // remaining time.
        while (newTime < time)
        {
            yield return new WaitForSeconds(0.5f);
            Handheld.Vibrate();
            newTime += 0.5f;
        }
    }
}
