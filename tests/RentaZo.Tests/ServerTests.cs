using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using RentaZo.Helpers;
using RentaZo.Models;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RentaZo.Tests
{
    /// <summary>
    /// The update server stand-in, started where the ServerUrl setting points.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// The listener starts in the Server constructor, so it is up before the first test of the
        /// class; HttpListener requires the prefix to end in "/".
        /// </summary>
        private readonly UpdateServer.Server mServer = new UpdateServer.Server(
            ConfigurationManager.AppSettings["ServerUrl"], Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));

        public void Dispose()
        {
            mServer.Dispose();
        }
    }

    public class ServerTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// The same temp folder under the current directory that ResumeDownloader writes to.
        /// </summary>
        private static readonly string Temp = Path.Combine(Directory.GetCurrentDirectory(), "temp");

        [Fact]
        public async Task ConfigReadsTheSampleDevice()
        {
            AppItem app = await Config.GetAppItem();
            Assert.True(AppItem.isValid(app));
            // The sample app entry must carry a higher code than this build: for build 1.0.3
            // (10003), a version of 10004 passes.
            Assert.True(app.Version > BuildConfig.getVersionCode());

            List<string> devices = await Config.GetDeviceList();
            // Assert.Single checks that the list holds exactly one name and returns it.
            DeviceInfo device = await Config.GetDeviceInfoItem(Assert.Single(devices));
            Assert.True(device.isValid());
            Assert.Equal("mg-s03", device.Model);

            List<Versions> versions = await Config.GetVersionList(device.Model);
            DeviceFwItem firmware = await Config.GetDeviceFwItem(device.Model, versions[0].Version);
            Assert.True(DeviceFwItem.isValid(firmware));
            Assert.Equal("any", firmware.Recovery.Format_type);
            Assert.NotEmpty(firmware.Recovery.Tutorial_images["ko-KR"]["factory_reset"]);
        }

        [Fact]
        public async Task DownloadGivesThePackageTheFirmwareItemDescribes()
        {
            FwItem item = await firmware();
            // A leftover file from an earlier run would make the downloader resume instead of
            // fetching the whole package.
            if (Directory.Exists(Temp))
                Directory.Delete(Temp, true);
            var downloader = new ResumeDownloader();
            var completions = new List<string>();
            int lastPercent = 0;
            downloader.OnProgressChanged += percent => lastPercent = percent;
            downloader.OnCompleted += error => completions.Add(error);

            Assert.True(await downloader.StartDownloadAsync(item));

            // Exactly one completion, and null means success.
            Assert.Equal(new string[] { null }, completions);
            // done * 100 / total reaches 100 on the last chunk, when done equals total.
            Assert.Equal(100, lastPercent);
            Assert.Equal(item.Md5, md5(Path.Combine(Temp, "mg-s03_1.2.0.zip")));
        }

        [Fact]
        public async Task PartialDownloadIsResumedWithARange()
        {
            FwItem item = await firmware();
            string path = Path.Combine(Temp, "mg-s03_1.2.0.zip");
            Directory.CreateDirectory(Temp);
            byte[] whole = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "files", "mg-s03_1.2.0.zip"));
            // Keeps the first 100 bytes, so the downloader asks for Range bytes=100-(size-1) and
            // the server answers 206 with the rest.
            File.WriteAllBytes(path, whole.Take(100).ToArray());
            var downloader = new ResumeDownloader();
            long sent = 0;
            downloader.OnStarted += length => sent = length;

            Assert.True(await downloader.StartDownloadAsync(item));

            // OnStarted gets the bytes still to come, the size minus the 100 already on disk; a
            // full 200 reply would give the whole size instead.
            Assert.Equal(item.Actual_content_size - 100, sent);
            Assert.Equal(item.Md5, md5(path));
        }

        private static async Task<FwItem> firmware()
        {
            return (await Config.GetDeviceFwItem("mg-s03", "1.2.0")).Recovery;
        }

        private static string md5(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                // Lowercase hex without dashes, the form compared with FwItem.Md5.
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
            }
        }
    }

    /// <summary>
    /// No server answers at the ServerUrl setting here.
    /// </summary>
    public class OfflineTests
    {
        [Fact]
        public async Task ConfigGivesNullWhenTheServerDoesNotAnswer()
        {
            Assert.Null(await Config.GetAppItem());
            Assert.Empty(await Config.GetDeviceList());
        }

        [Fact]
        public async Task DownloadFromAnAddressThatDoesNotAnswerFails()
        {
            var downloader = new ResumeDownloader();
            var completions = new List<string>();
            downloader.OnCompleted += error => completions.Add(error);

            // Any connection error lands in the downloader's catch, so OnCompleted is raised once
            // with the error message and the call returns false.
            bool done = await downloader.StartDownloadAsync(new FwItem
            {
                Urls = new List<string> { ConfigurationManager.AppSettings["ServerUrl"] + "files/none.zip" },
                Actual_content_size = 10
            });

            Assert.False(done);
            Assert.False(string.IsNullOrEmpty(Assert.Single(completions)));
        }
    }
}
