/*
 * Turns the executing assembly's version into an integer code that can be compared with
 * AppItem.Version, and into a "v"-prefixed display string.
 */
using System;
using System.Reflection;

namespace RentaZo.Helpers
{
    public static class BuildConfig
    {
        /// <summary>
        /// major * 10000 + minor * 100 + build, so 1.0.3 gives 10003, the scheme of AppItem.Version.
        /// </summary>
        public static int getVersionCode()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            return version.Major * 10000 + version.Minor * 100 + version.Build;
        }

        public static string getVersionString()
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            // 1.0.3 gives "v1.0.3"; the fourth (revision) field of the version is not shown.
            return "v" + version.Major + "." + version.Minor + "." + version.Build;
        }
    }
}
