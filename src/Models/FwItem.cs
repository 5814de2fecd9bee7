using System;
using System.Collections.Generic;

namespace RentaZo.Models
{
    public class FwItem
    {
        public List<String> Urls { get; set; }
        public String Md5 { get; set; }
        public long Actual_content_size { get; set; }
        /// <summary>
        /// In MB; long, so Required_disk_size * 1024 * 1024 does not overflow.
        /// </summary>
        public long Required_disk_size { get; set; }
        public bool Copy { get; set; }
        public String Target_path { get; set; }
        public String Source_path { get; set; }
        public bool Force_format { get; set; }
        public String Format_type { get; set; }
        /// <summary>
        /// Locale ("default", "ko-KR", ...) -> mode ("normal", "factory_reset") -> image paths.
        /// </summary>
        public Dictionary<String, Dictionary<String, List<String>>> Tutorial_images { get; set; }
    }
}
