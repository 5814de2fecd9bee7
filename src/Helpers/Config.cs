/*
 * Fetches the update server's JSON documents (app entry, device names, device info, a model's
 * version list, one version's firmware entry) and deserializes them into the models. Every call
 * goes through one shared get, which resolves a relative path against the ServerUrl setting.
 * Device, model and version names are passed through Uri.EscapeDataString, so characters such as
 * spaces or '?' cannot break the path. InitLog is separate: it points Log at a file per day under
 * log/ in the current directory.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RentaZo.Models;

namespace RentaZo.Helpers
{
    /// <summary>
    /// Reads the update server, whose base address is the ServerUrl setting of App.config.
    /// A failed call is logged and gives null, or an empty list for the list calls.
    /// </summary>
    public static class Config
    {
        private static readonly HttpClient mClient = new HttpClient();

        public static void InitLog()
        {
            string dir = Path.Combine(Directory.GetCurrentDirectory(), "log");
            Directory.CreateDirectory(dir);
            // yyyyMMdd gives an eight-digit name for each day, so calling InitLog on a later day
            // starts a new file.
            Log.FilePath = Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".log");
        }

        public static Task<AppItem> GetAppItem()
        {
            return get<AppItem>("app.json");
        }

        public static async Task<List<string>> GetDeviceList()
        {
            return await get<List<string>>("devices.json") ?? new List<string>();
        }

        public static Task<DeviceInfo> GetDeviceInfoItem(string dev)
        {
            return get<DeviceInfo>("devices/" + Uri.EscapeDataString(dev) + ".json");
        }

        public static async Task<List<Versions>> GetVersionList(string model)
        {
            return await get<List<Versions>>(Uri.EscapeDataString(model) + "/versions.json") ?? new List<Versions>();
        }

        public static Task<DeviceFwItem> GetDeviceFwItem(string model, string version)
        {
            return get<DeviceFwItem>(Uri.EscapeDataString(model) + "/" + Uri.EscapeDataString(version) + ".json");
        }

        private static async Task<T> get<T>(string path)
        {
            try
            {
                Uri uri = new Uri(new Uri(ConfigurationManager.AppSettings["ServerUrl"]), path);
                string json = await mClient.GetStringAsync(uri);
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                Log.e("Config", path + " : " + e.ToString());
                return default(T);
            }
        }
    }
}
