// Stand-in: Xamarin.Essentials, whose served package throws on this host. MainThread is the phone's main-thread
// queue, FileSystem and Preferences live in the app's data folder, Share is kept as a share-sheet record.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Stubs;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>
        /// Always queued, even when called on the main thread; Xamarin.Essentials runs the action
        /// at once in that case.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => PhoneState.Post(action);
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Folder("files");

        static string Folder(string name)
        {
            var path = Path.Combine(PhoneState.DataDirectory, name);
            Directory.CreateDirectory(path);
            return path;
        }
    }

    /// <summary>Values kept as text in one JSON file in the app's data folder.</summary>
    public static class Preferences
    {
        static string loadedFrom;
        static Dictionary<string, string> values;

        static Dictionary<string, string> Values
        {
            get
            {
                var path = FilePath;
                if (loadedFrom != path)
                {
                    values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                    loadedFrom = path;
                }
                return values;
            }
        }

        static string FilePath => Path.Combine(PhoneState.DataDirectory, "shared_prefs", "preferences.json");

        static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        }

        static T Get<T>(string key, T defaultValue, Func<string, T> parse) => Values.TryGetValue(key, out var text) ? parse(text) : defaultValue;

        static void Store(string key, string text)
        {
            Values[key] = text;
            Save();
        }

        public static bool ContainsKey(string key) => Values.ContainsKey(key);

        public static void Remove(string key)
        {
            if (Values.Remove(key)) Save();
        }

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, t => t);
        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);
        public static int Get(string key, int defaultValue) => Get(key, defaultValue, t => int.Parse(t, CultureInfo.InvariantCulture));
        public static DateTime Get(string key, DateTime defaultValue) => Get(key, defaultValue, t => DateTime.FromBinary(long.Parse(t, CultureInfo.InvariantCulture)));

        public static void Set(string key, bool value) => Store(key, value.ToString());
        public static void Set(string key, int value) => Store(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, DateTime value) => Store(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));

        public static void Set(string key, string value)
        {
            if (value == null) Remove(key);
            else Store(key, value);
        }
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }
        public double Height { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Fixed size here; Xamarin.Essentials reports the real screen, with its density,
        /// orientation and rotation.
        /// </summary>
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 1920);
    }

    /// <summary>One instance per platform, so == compares them.</summary>
    public sealed class DevicePlatform
    {
        public static DevicePlatform Android { get; } = new DevicePlatform();
        public static DevicePlatform iOS { get; } = new DevicePlatform();
    }

    public sealed class DeviceIdiom
    {
        public static DeviceIdiom Phone { get; } = new DeviceIdiom();
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom();
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Fixed values here, whatever the device.
        /// </summary>
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static string Manufacturer => "stubs";
        public static string Name => "Phone";
        public static string Model => "stubs/Phone";
    }

    public enum NetworkAccess { Unknown = 0, None = 1, Local = 2, ConstrainedInternet = 3, Internet = 4 }

    public static class Connectivity
    {
        /// <summary>
        /// Always Internet here; Xamarin.Essentials reports the current access.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public static class AppInfo
    {
        public static string PackageName => PhoneState.PackageName;
    }

    public class ShareTextRequest
    {
        public string Title { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string Uri { get; set; }
        public System.Drawing.Rectangle PresentationSourceBounds { get; set; }
    }

    public static class Share
    {
        /// <summary>The share sheet: the request is kept as a record.</summary>
        public static Task RequestAsync(ShareTextRequest request)
        {
            PhoneState.Record("share", "title \"" + request.Title + "\" subject \"" + request.Subject + "\" text \"" + request.Text + "\" uri " + request.Uri);
            return Task.CompletedTask;
        }
    }
}
