/*
 * Runs RufusHelper against a temporary folder named by RUFUS_ROOT. Each test starts with two
 * folders, E_ONE holding a file and F_TWO holding a subfolder. The test subscribes handlers that
 * turn every engine callback into a short string on a blocking queue, then calls the helper and
 * reads events back with next. Dispose detaches the handlers and deletes the folder. UtilTests
 * separately compares Util's free-space figure with DriveInfo.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using RentaZo.Helpers;
using Xunit;

namespace RentaZo.Tests
{
    /// <summary>
    /// RufusHelper on the engine's stand-in, whose drives are the folders under RUFUS_ROOT.
    /// </summary>
    public class UsbTests : IDisposable
    {
        /// <summary>
        /// Static, so every test instance shares the path. Dispose deletes it and the next
        /// constructor recreates it. The Guid keeps separate runs apart.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "rentazo-drives-" + Guid.NewGuid().ToString("N"));
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        private readonly RufusHelper mRufus;
        /// <summary>
        /// Callbacks may arrive on other threads; the blocking queue hands them to the test thread
        /// in arrival order.
        /// </summary>
        private readonly BlockingCollection<string> mEvents = new BlockingCollection<string>();

        public UsbTests()
        {
            Directory.CreateDirectory(Path.Combine(Root, "E_ONE"));
            File.WriteAllText(Path.Combine(Root, "E_ONE", "old.bin"), "old");
            Directory.CreateDirectory(Path.Combine(Root, "F_TWO", "dir"));
            // Set before the helper is fetched and before any call to it.
            Environment.SetEnvironmentVariable("RUFUS_ROOT", Root);
            mRufus = RufusHelper.GetInstance();
            mRufus.OnDeviceList += onDeviceList;
            mRufus.OnGetDeviceFinish += onGetDeviceFinish;
            mRufus.OnDeviceRemoved += onDeviceRemoved;
            mRufus.OnFormatDone += onFormatDone;
            mRufus.OnFormatError += onFormatError;
            // The watcher reports the folders made above; they are not what the tests look for.
            Thread.Sleep(1000);
        }

        /// <summary>
        /// Handlers are detached before the delete, so removal events it causes never reach this
        /// instance's queue. The sleep gives the engine a second before the next test rebuilds the
        /// folders.
        /// </summary>
        public void Dispose()
        {
            mRufus.OnDeviceList -= onDeviceList;
            mRufus.OnGetDeviceFinish -= onGetDeviceFinish;
            mRufus.OnDeviceRemoved -= onDeviceRemoved;
            mRufus.OnFormatDone -= onFormatDone;
            mRufus.OnFormatError -= onFormatError;
            Directory.Delete(Root, true);
            Thread.Sleep(1000);
        }

        private void onDeviceList(string name, string label, int index) { mEvents.Add("list " + name + " " + label + " " + index); }
        private void onGetDeviceFinish() { mEvents.Add("finish"); }
        private void onDeviceRemoved(string volume) { mEvents.Add("removed " + volume); }
        private void onFormatDone(string volume) { mEvents.Add("done " + volume); }
        /// <summary>
        /// Only the id is recorded, so tests match errors by id alone.
        /// </summary>
        private void onFormatError(string msg, int id) { mEvents.Add("error " + id); }

        /// <summary>
        /// Fails the test if no event arrives within ten seconds.
        /// </summary>
        private string next()
        {
            string e;
            Assert.True(mEvents.TryTake(out e, Wait), "no event from the engine");
            return e;
        }

        [Fact]
        public void DrivesAreListedWithNameLabelAndIndex()
        {
            mRufus.GetDevices();

            // Contains is used, so the two listings and finish may come in any order. The name
            // pairs the folder's label with its letter, and the index follows listing order.
            var events = new[] { next(), next(), next() };
            Assert.Contains("list ONE (E:) ONE 0", events);
            Assert.Contains("list TWO (F:) TWO 1", events);
            Assert.Contains("finish", events);
        }

        [Fact]
        public void FormatEmptiesTheDriveAndReportsItsLetter()
        {
            // The first argument picks drive index 1, F_TWO, and the second the file system.
            // Nonzero means accepted, and only F_TWO is emptied.
            Assert.NotEqual(0, mRufus.Format(1, 1));

            Assert.Equal("done F", next());
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Root, "F_TWO")));
            Assert.True(File.Exists(Path.Combine(Root, "E_ONE", "old.bin")));
        }

        [Fact]
        public void FormatRefusesAnUnsupportedFileSystemAndAMissingDrive()
        {
            // File system code 2 is accepted by the call but reported as error id 1, leaving E_ONE
            // untouched.
            Assert.NotEqual(0, mRufus.Format(0, 2));
            Assert.Equal("error 1", next());
            Assert.True(File.Exists(Path.Combine(Root, "E_ONE", "old.bin")));

            // Index 5 is past both drives, so 0 comes back and no event is read.
            Assert.Equal(0, mRufus.Format(5, 1));
        }

        [Fact]
        public void RemovingADriveReportsItsLetter()
        {
            Directory.Delete(Path.Combine(Root, "E_ONE"), true);

            Assert.Equal("removed E", next());
        }
    }

    public class UtilTests
    {
        [Fact]
        public void AvailableSpaceIsTheDrivesFreeSpace()
        {
            string here = Directory.GetCurrentDirectory();
            DriveInfo drive = DriveInfo.GetDrives().Single(d => d.Name == Path.GetPathRoot(here));

            // 64L << 20 is 67108864 bytes, a 64 MiB margin for free space changing between the two
            // reads.
            Assert.InRange(Util.GetAvailableSpace(here), drive.AvailableFreeSpace - (64L << 20), drive.AvailableFreeSpace + (64L << 20));
        }
    }
}
