/*
 * Holds a language, device info, firmware item, version list, update flag and volume; the
 * constructor calls clear() so a new instance starts with fresh empty values.
 */
using System.Collections.Generic;

namespace RentaZo.Models
{
    public class Storage
    {
        public Language language { get; set; }
        public DeviceInfo deviceInfo { get; set; }
        public FwItem fwItem { get; set; }

        public List<Versions> versionList { get; set; }
        public bool update { get; set; }
        public string volume { get; set; }

        public Storage()
        {
            clear();
        }

        /// <summary>
        /// Assigns new objects rather than emptying the old ones, so references taken earlier keep
        /// their previous data.
        /// </summary>
        public void clear()
        {
            language = new Language();
            deviceInfo = new DeviceInfo();
            fwItem = new FwItem();
            volume = "";
            versionList = new List<Versions>();
            update = false;
        }
    }
}
