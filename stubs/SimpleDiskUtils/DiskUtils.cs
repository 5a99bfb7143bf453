// Stand-in for the SimpleDiskUtils plug-in: free, used and total space, in megabytes, of the drive that
// holds the game's data folder (Application.persistentDataPath). There is one storage here, so the
// external/internal choice of the device plug-in makes no difference.
using System.IO;
using UnityEngine;

namespace SimpleDiskUtils
{
    public static class DiskUtils
    {
        private const long MEGABYTE = 1024 * 1024;

        private static DriveInfo DataDrive()
        {
            return new DriveInfo(Path.GetFullPath(Application.persistentDataPath));
        }

        public static int CheckAvailableSpace(bool isExternalStorage = true)
        {
            return (int)(DataDrive().AvailableFreeSpace / MEGABYTE);
        }

        public static int CheckBusySpace(bool isExternalStorage = true)
        {
            DriveInfo drive = DataDrive();
            return (int)((drive.TotalSize - drive.AvailableFreeSpace) / MEGABYTE);
        }

        public static int CheckTotalSpace(bool isExternalStorage = true)
        {
            return (int)(DataDrive().TotalSize / MEGABYTE);
        }
    }
}
