/*
 * Computes a rough device score once and caches it in a static field.
 */
using UnityEngine;

public class PerformanceEstimater
{
    public static int cachedPerfomance = 0;

    public static int GetLevel()
    {
        // A computed result of 0 is not treated as cached, so it is recomputed on later calls.
        if (cachedPerfomance > 0)
        {
            return cachedPerfomance;
        }

        var cashInt = (Screen.width * Screen.height);
        float estimatedPerformance = 0f;
        // Example: processorFrequency 2000 adds 20 by integer division, a 1920x1080 screen adds
        // 207 (2073600 / 10000, also integer), 2048 graphics memory adds 20.48 and 4096 system
        // memory adds 20.48, for a total of 267 after truncation.
        estimatedPerformance += SystemInfo.processorFrequency / 100;
        estimatedPerformance += cashInt / 10000;
        estimatedPerformance += SystemInfo.graphicsMemorySize / 100f;
        estimatedPerformance += SystemInfo.systemMemorySize / 200f;
       
        cachedPerfomance = (int) (estimatedPerformance);
        return (int) (estimatedPerformance);
    }
}
