/*
 * Debug label showing free, used and total disk space; it is removed unless the debug UI is on.
 */
using SimpleDiskUtils;
using UnityEngine;

public class FreeSpaceView : MonoBehaviour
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
        label.text = "F: " + DiskUtils.CheckAvailableSpace(true)
            + " O: " + DiskUtils.CheckBusySpace(true)
            + " T: " + DiskUtils.CheckTotalSpace(true);
    }
}
