/*
 * Checks the validity rules and the locale fallback of the models without any server.
 */
using System.Collections.Generic;
using RentaZo.Models;
using Xunit;

namespace RentaZo.Tests
{
    public class ModelTests
    {
        [Fact]
        public void UpdateLinkFallsBackToTheDefaultOne()
        {
            var app = new AppItem { Version = 10004, Url = new Dictionary<string, string> { { "default", "en" }, { "ko-KR", "ko" } } };

            Assert.Equal("ko", app.getUrl("ko-KR"));
            Assert.Equal("en", app.getUrl("en-US"));
            // Without a "default" link the item is invalid, even though the ko-KR link exists.
            Assert.False(AppItem.isValid(new AppItem { Version = 10004, Url = new Dictionary<string, string> { { "ko-KR", "ko" } } }));
            Assert.False(AppItem.isValid(null));
        }

        [Fact]
        public void DeviceWithAnEmptyReleaseNoteIsNotListed()
        {
            var device = new DeviceInfo { Name = "n", Model = "m", Image = "i", Release_notes = new Dictionary<string, string> { { "default", "" } } };

            Assert.False(device.isValid());
            Assert.False(new DeviceInfo { Name = "n", Model = "m", Image = "i" }.isValid());
        }

        [Fact]
        public void FirmwareItemNeedsADownloadInTheImageThatIsUsed()
        {
            var withUrl = new FwItem { Urls = new List<string> { "http://localhost/a.zip" } };
            var withoutUrl = new FwItem { Urls = new List<string>() };

            Assert.True(DeviceFwItem.isValid(new DeviceFwItem { Normal = withUrl }));
            // A Recovery with an empty URL list makes the whole item invalid even though Normal
            // has a URL, because only Recovery is checked when it is present.
            Assert.False(DeviceFwItem.isValid(new DeviceFwItem { Normal = withUrl, Recovery = withoutUrl }));
            // Neither image is set, so there is no item to check.
            Assert.False(DeviceFwItem.isValid(new DeviceFwItem()));
            Assert.False(DeviceFwItem.isValid(null));
        }
    }
}
