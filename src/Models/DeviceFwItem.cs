/*
 * Firmware entry of one version, with a Normal and a Recovery image. Validity checks only the
 * image in use (Recovery when present), while ToString prints both as JSON.
 */
using System;
using Newtonsoft.Json;

namespace RentaZo.Models
{
    public class DeviceFwItem
    {
        public FwItem Normal { get; set; }
        public FwItem Recovery { get; set; }

        /// <summary>
        /// Valid when the item SelectDevicePage takes (Recovery, else Normal) has a download URL.
        /// </summary>
        public bool isValid()
        {
            FwItem item = Recovery != null ? Recovery : Normal;
            return item != null && item.Urls != null && item.Urls.Count > 0;
        }

        public static bool isValid(DeviceFwItem deviceFwItem)
        {
            // Null-safe form for a reply that never arrived, since Config gives null on failure.
            return deviceFwItem != null && deviceFwItem.isValid();
        }

        public override String ToString()
        {
            return "DeviceFwItem{" +
                    "normal: " + JsonConvert.SerializeObject(Normal) +
                    ", recovery: " + JsonConvert.SerializeObject(Recovery) +
                    "}";
        }
    }
}
