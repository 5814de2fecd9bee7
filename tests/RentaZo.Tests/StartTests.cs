/*
 * Checks three start-up pieces against the test assembly's own build. The library bundled as a
 * manifest resource must load and resolve by its full name, the version code and string must be
 * derived from the assembly version, and an error logged after InitLog must land in the log file.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using RentaZo.Helpers;
using Xunit;

namespace RentaZo.Tests
{
    public class StartTests
    {
        [Fact]
        public void BundledLibraryLoadsFromTheExeResources()
        {
            // Single throws when no resource name, or more than one, ends with DotNetZip.dll, so a
            // missing or duplicated bundle fails here.
            string resource = typeof(Config).Assembly.GetManifestResourceNames().Single(n => n.EndsWith("DotNetZip.dll"));

            EmbeddedAssembly.Load(resource, "DotNetZip.dll");

            // Lookup is by full display name; the type check below confirms that what came back is
            // the zip library.
            Assembly loaded = EmbeddedAssembly.Get("DotNetZip, Version=1.16.0.0, Culture=neutral, PublicKeyToken=6583c7c814667745");
            Assert.NotNull(loaded);
            Assert.NotNull(loaded.GetType("Ionic.Zip.ZipFile"));
        }

        [Fact]
        public void VersionCodeFollowsTheAssemblyVersion()
        {
            var version = typeof(Config).Assembly.GetName().Version;

            // Version 1.2.3 gives code 1*10000 + 2*100 + 3 = 10203 and string "v1.2.3".
            Assert.Equal(version.Major * 10000 + version.Minor * 100 + version.Build, BuildConfig.getVersionCode());
            Assert.Equal("v" + version.Major + "." + version.Minor + "." + version.Build, BuildConfig.getVersionString());
        }

        [Fact]
        public void ErrorsGoToTheLogFileThatInitLogSetsUp()
        {
            Config.InitLog();

            Log.e("unhandled", "boom");

            // The logged line is expected as level letter, slash, tag, colon and message.
            Assert.Contains("E/unhandled: boom", File.ReadAllText(Log.FilePath));
        }
    }
}
