/*
 * Debug label showing the performance score and the chosen asset bundle variant, refreshed every
 * frame; it is destroyed unless the debug UI is on.
 */
using UnityEngine;
using AssetBundles;
using Assets.Modules.utils;
using Assets.Modules.utils.singletone;

public class PerformanceParrotsView : MonoBehaviour
{
    [SerializeField]
    private UILabel label;

    void Start()
    {
        if (!DebugModel.ShowDebugUI)
        {
            Destroy(gameObject);
            return;
        }
        label.text = "Perf. Parrots: " + PerformanceEstimater.GetLevel()+"\n"+Singleton<AssetBundleChooser>.Instance.ChosenVariant;
    }

    private void Update()
    {
        label.text = "Perf. Parrots: " + PerformanceEstimater.GetLevel()+ "\n" + Singleton<AssetBundleChooser>.Instance.ChosenVariant; 
    }
}
