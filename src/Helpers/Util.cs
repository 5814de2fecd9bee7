using System.IO;

namespace RentaZo.Helpers
{
    public static class Util
    {
        /// <summary>
        /// Free bytes of the drive holding path.
        /// </summary>
        public static long GetAvailableSpace(string path)
        {
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace;
        }

        /// <summary>
        /// The letter of the drive holding path, without colon: "C" for "C:\temp".
        /// </summary>
        public static string getVolumeLabel(string path)
        {
            return Path.GetPathRoot(Path.GetFullPath(path)).TrimEnd(Path.DirectorySeparatorChar).TrimEnd(Path.VolumeSeparatorChar);
        }
    }
}
