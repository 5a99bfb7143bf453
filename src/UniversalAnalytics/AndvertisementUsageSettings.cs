/*
 * Serializable on/off switches for three advertising networks.
 */
using System;

namespace UniversalAnalytics
{
    [Serializable]
    public class AndvertisementUsageSettings
    {
        public bool UseChartBoost;
        public bool UseMillenium;
        public bool UseUnityAds;
    }
}
