/*
 * Keeps one lazily created instance whose table is the chosen language's JSON parsed into a
 * key-to-text dictionary. The constructor starts from the installed UI culture, and ChangeCulture
 * replaces the whole table and records the locale.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using RentaZo.Properties;

namespace RentaZo.Helpers
{
    /// <summary>
    /// The texts of the current language, read from the JSON tables embedded in localRes:
    /// resources_ko for "ko-KR", resources_en for every other locale.
    /// </summary>
    public class LocalStringResource
    {
        private static LocalStringResource mInstance;

        private Dictionary<string, string> mTable;

        public string CurrentCulture { get; private set; }

        public static LocalStringResource GetInstance()
        {
            if (mInstance == null)
            {
                mInstance = new LocalStringResource();
            }
            return mInstance;
        }

        private LocalStringResource()
        {
            ChangeCulture(CultureInfo.InstalledUICulture.Name);
        }

        public void ChangeCulture(string locale)
        {
            byte[] table = locale == "ko-KR" ? localRes.resources_ko : localRes.resources_en;
            mTable = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(table));
            CurrentCulture = locale;
        }

        public string this[string key]
        {
            // A key missing from the table throws KeyNotFoundException instead of giving null;
            // LanguageTests checks that every key the code looks up exists in both tables.
            get { return mTable[key]; }
        }
    }
}
