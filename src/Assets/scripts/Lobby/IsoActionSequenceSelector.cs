/*
 * Chooses the action sequences to play from the device's screen shape and size. It holds a default
 * array and a list of overrides, each keyed by a width:height ratio and a minimum diagonal in
 * inches. ActualActionSequences reads DeviceStatus.Instance on every access, keeps the overrides
 * the device meets and returns the one with the largest thresholds, or the defaults if none apply.
 * The copy constructors make deep copies by building a new IsoActionSequence for each element.
 */
using UnityEngine;
using Assets.Modules.utils.DeviceStatus;
namespace Assets.Scripts.Lobby
{
    [System.Serializable]
    public class IsoActionSequenceSelector
    {
        
        [System.Serializable]
        public class ScreenOverrideSequence {
            public float width;
            public float height;
            public float screenSizeInches;
            public IsoActionSequence[] actionSequences;
            public ScreenOverrideSequence()
            {
                width = 16;
                height = 9;
                // With 0 the size threshold becomes -0.01, so this override accepts a device of
                // any size.
                screenSizeInches = 0f; //not specified
                actionSequences = new IsoActionSequence[0];
            }
            public ScreenOverrideSequence(ScreenOverrideSequence source)
            {
                width = source.width;
                height = source.height;
                screenSizeInches = source.screenSizeInches;
                actionSequences = new IsoActionSequence[source.actionSequences.Length];
                for (int i = 0; i < actionSequences.Length; ++i)
                {
                    actionSequences[i] = new IsoActionSequence(source.actionSequences[i]);
                }
            }

            public float AspectRatio
            {
                get
                {
                    // Shows the ratio as a float, for example 16/9 = 1.7778. A height of 0 gives
                    // +Infinity for a positive width, and no device reaches that.
                    return width / height;
                }
            }
        }

       

        public ScreenOverrideSequence[] overrideSequences;

        /// <summary>
        /// FormerlySerializedAs lets Unity load data saved under the old field name
        /// "actionSequences".
        /// </summary>
        [Tooltip("Последовательности действий"), UnityEngine.Serialization.FormerlySerializedAs("actionSequences")]
        public IsoActionSequence[] defaultActionSequences = new IsoActionSequence[0];

      

        
        public IsoActionSequenceSelector()
        {
            defaultActionSequences = new IsoActionSequence[0];
            overrideSequences = new ScreenOverrideSequence[0];
        }
        /// <summary>
        /// Expects both arrays on the source to be non-null, and copies every element, so edits to
        /// the copy leave the source unchanged.
        /// </summary>
        public IsoActionSequenceSelector(IsoActionSequenceSelector source)
        {
            defaultActionSequences = new IsoActionSequence[source.defaultActionSequences.Length];
            for (int i = 0; i < defaultActionSequences.Length; ++i)
            {
                defaultActionSequences[i] = new IsoActionSequence(source.defaultActionSequences[i]);
            }
            overrideSequences = new ScreenOverrideSequence[source.overrideSequences.Length];
            for (int i = 0; i < overrideSequences.Length; ++i)
            {
                overrideSequences[i] = new ScreenOverrideSequence(source.overrideSequences[i]);
            }
        }
        /// <summary>
        /// Получает действующие последовательности действий в данный момент
        /// </summary>
        public IsoActionSequence[] ActualActionSequences
        {
            get
            {
                DeviceStatus deviceStatus = DeviceStatus.Instance;
                // When there is no DeviceStatus or no override, the default array itself is
                // returned, not a copy.
                if (deviceStatus == null || overrideSequences.Length == 0)
                {
                    return defaultActionSequences;
                }
                float deviceAspectRatio = deviceStatus.AspectRatioFloat;
                float deviceInchesSize = deviceStatus.ScreenSizeInInches;
                IsoActionSequence[] selected = defaultActionSequences;
                // Both start at MinValue, so the first override the device qualifies for always
                // replaces the defaults.
                float bestRatio = float.MinValue;
                float bestSizeMatch = float.MinValue;
                // Array order matters. With A (ratio 2.0, 5 in) before B (ratio 1.5, 7 in) and a
                // device that meets both, B has the lower ratio and so never replaces A, and A is
                // returned.
                for (int i = 0; i < overrideSequences.Length; ++i)
                {
                    var ov = overrideSequences[i];
                    // The small tolerance still accepts a device whose ratio equals the override's
                    // apart from float rounding. A 16x9 override needs only 1.7768, so a device
                    // reporting 1.7777 qualifies.
                    float hardAspectRatio = ov.AspectRatio - 0.001f;
                    float hardScreenSizeInches = ov.screenSizeInches - 0.01f;
                    // An override applies only when the device meets both its ratio and its size.
                    // It replaces the current pick when neither value is lower than the pick's and
                    // at least one is greater. So of two overrides with the same size, the one with
                    // the higher qualifying ratio is used.
                    if (deviceAspectRatio >= hardAspectRatio && deviceInchesSize >= hardScreenSizeInches && ((hardAspectRatio > bestRatio && hardScreenSizeInches >= bestSizeMatch) || (hardAspectRatio >= bestRatio && hardScreenSizeInches > bestSizeMatch)))
                    {
                        selected = ov.actionSequences;
                        bestRatio = hardAspectRatio; bestSizeMatch = hardScreenSizeInches;
                    }
                }
                return selected;
            }
        }



    }
}
