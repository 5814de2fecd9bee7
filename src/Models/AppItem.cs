/*
 * Holds a map of URLs keyed by name plus a version number, and counts as valid only with a
 * positive version and a "default" entry. getUrl uses that entry when the requested key is
 * missing.
 */
using System;
using System.Collections.Generic;

namespace RentaZo.Models
{
    public class AppItem
    {
        public Dictionary<String, String> Url { get; set; }
        public int Version { get; set; }

        public bool isValid()
        {
            return Url != null && Url.ContainsKey(DEFAULT_KEY) && Version > 0;
        }

        public static bool isValid(AppItem appItem)
        {
            return appItem != null && appItem.isValid();
        }

        public override String ToString()
        {
            return "AppItem{" +
                    "url: " + DictionaryToString(Url) +
                    ", version: " + Version +
                    "}";
        }

        public String DictionaryToString(Dictionary<String, String> dictionary)
        {
            String res = "{";
            foreach (KeyValuePair<String, String> entry in dictionary)
            {
                res += entry.Key + " : " + entry.Value + ", ";
            }

            // Strips the trailing separator. For example, one entry a=x builds "{a : x, " and
            // returns "{a : x}", while an empty dictionary gives "{}".
            return res.TrimEnd(new char[] { ',', ' ' }) + "}";
        }

        public static string DEFAULT_KEY = "default";

        public String getUrl(String key)
        {
            String res;
            // If neither the key nor the default entry is present, res stays null and null is
            // returned.
            if (!Url.TryGetValue(key, out res))
                Url.TryGetValue(DEFAULT_KEY, out res);
            return res;
        }
    }
}
