// Stand-in: Android.Content, Android.OS, Android.Runtime, Android.Net, Android.Provider, Android.Media and the
// Manifest constants of Xamarin.Android. One app context; intents and explicit broadcasts are delivered to the
// installed classes (see Stubs.PhoneState).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Stubs;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1 }

    public static class ResourceIdManager
    {
        /// <summary>
        /// This does nothing in this stub, while Xamarin.Android refreshes the resource id values
        /// here.
        /// </summary>
        public static void UpdateIdValues() { }
    }

    public static class Extensions
    {
        /// <summary>
        /// This is a plain C# cast that throws InvalidCastException on a wrong type.
        /// Xamarin.Android instead checks the Java object's type through JNI and throws a Java cast
        /// exception.
        /// </summary>
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => (T)(object)instance;
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { JellyBeanMr1 = 17, O = 26, Tiramisu = 33 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This is settable here and starts at API 33, while on a device it is fixed to the
            /// phone's own Android version.
            /// </summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;
        }
    }

    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();
        public Bundle() { }
        public Bundle(Bundle other) { foreach (var pair in other.Values) Values[pair.Key] = pair.Value; }
        public void PutString(string key, string value) => Values[key] = value;
        public void PutInt(string key, int value) => Values[key] = value;
        public string GetString(string key) => Values.TryGetValue(key, out var value) ? value as string : null;
        public int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var value) && value is int i ? i : defaultValue;
    }

    public static class Environment
    {
        /// <summary>True on most phones; a test may set a phone whose external storage is a real card.</summary>
        public static bool IsExternalStorageEmulated { get; set; } = true;

        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var path = Path.Combine(PhoneState.DataDirectory, "sdcard");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }

        public static Uri Parse(string text) => new Uri(text);
        public string Scheme => text.Contains(":") ? text.Substring(0, text.IndexOf(':')) : null;
        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri other && other.text == text;
        public override int GetHashCode() => text.GetHashCode();

        public class Builder
        {
            string scheme, path;
            public Builder Scheme(string value) { scheme = value; return this; }
            public Builder Path(string value) { path = value; return this; }
            public Uri Build() => new Uri(scheme + ":///" + path);
        }
    }
}

namespace Android.Media
{
    public enum RingtoneType { Notification = 2 }

    public static class RingtoneManager
    {
        public static Android.Net.Uri GetDefaultUri(RingtoneType type) => Android.Net.Uri.Parse("content://settings/system/notification_sound");
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public static string GetString(Android.Content.ContentResolver resolver, string name) =>
                resolver.SecureSettings.TryGetValue(name, out var value) ? value : null;
        }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>An intent for the launcher activity that the manifest declares, or null.</summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            if (packageName != PhoneState.PackageName || PhoneState.LauncherActivity == null) return null;
            var intent = new Intent(Android.App.Application.Context, PhoneState.LauncherActivity);
            intent.SetAction("android.intent.action.MAIN");
            intent.AddCategory("android.intent.category.LAUNCHER");
            // Android also adds the new-task flag to this intent, but this stub leaves its flags
            // unset.
            return intent;
        }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public int Icon { get; set; }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public class NotFoundException : Java.Lang.Throwable
        {
            public NotFoundException(string message) : base(message) { }
        }

        static readonly Dictionary<string, string> ClassOfType = new Dictionary<string, string>
        {
            { "drawable", "Drawable" }, { "mipmap", "Mipmap" }, { "raw", "Raw" }, { "string", "String" },
            { "layout", "Layout" }, { "id", "Id" }, { "xml", "Xml" }
        };

        /// <summary>The id of a named resource in the app's Resource classes; 0 where there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (defPackage != PhoneState.PackageName || !ClassOfType.TryGetValue(defType, out var className)) return 0;
            foreach (var resource in PhoneState.ResourceClasses)
            {
                var field = resource.GetNestedType(className)?.GetField(name);
                if (field != null) return (int)field.GetValue(null);
            }
            return 0;
        }

        /// <summary>"package:type/name" of a resource id; throws NotFoundException for an unknown id.</summary>
        public string GetResourceName(int id)
        {
            var found = Find(id);
            if (found == null) throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            return PhoneState.PackageName + ":" + found.Value.Type + "/" + found.Value.Name;
        }

        /// <summary>A string from Resources/values/strings.xml, formatted with the arguments.</summary>
        public string GetString(int id, params Java.Lang.Object[] formatArgs)
        {
            var found = Find(id);
            var file = Path.Combine(PhoneState.ResourcesDirectory, "values", "strings.xml");
            var value = found == null || !File.Exists(file) ? null :
                XDocument.Load(file).Root.Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == found.Value.Name)?.Value;
            if (value == null) throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            // Only Resources/values/strings.xml is read, so locale-specific values folders are
            // never chosen as Android would. This stub formats with .NET composite placeholders
            // such as {0}. A Java %s or %1$s placeholder, which Android's String.format would
            // fill, stays as written.
            return formatArgs.Length == 0 ? value : string.Format(value, formatArgs.Select(a => (object)a.ToString()).ToArray());
        }

        internal static (string Type, string Name)? Find(int id)
        {
            foreach (var resource in PhoneState.ResourceClasses)
                foreach (var nested in resource.GetNestedTypes())
                    foreach (var field in nested.GetFields())
                        if (field.IsLiteral && field.FieldType == typeof(int) && (int)field.GetValue(null) == id)
                            return (ClassOfType.First(p => p.Value == nested.Name).Key, field.Name);
            return null;
        }
    }
}

namespace Android.Content
{
    public enum ActivityFlags { NewTask = 0x10000000 }

    public class ActivityNotFoundException : Java.Lang.Throwable
    {
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>Settings.Secure values; none is set unless the phone sets one.</summary>
        public Dictionary<string, string> SecureSettings { get; } = new Dictionary<string, string>();
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, string className)
        {
            PackageName = context.PackageName;
            ClassName = className;
        }

        public string PackageName { get; }
        public string ClassName { get; }
        public override bool Equals(object obj) => obj is ComponentName other && other.ClassName == ClassName && other.PackageName == PackageName;
        public override int GetHashCode() => ClassName.GetHashCode();
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";

        readonly List<string> categories = new List<string>();

        public Intent() { }
        public Intent(Context context, Type type) { Component = type; }
        public Intent(Intent other)
        {
            Component = other.Component;
            Action = other.Action;
            Data = other.Data;
            Flags = other.Flags;
            categories.AddRange(other.categories);
            Extras = new Android.OS.Bundle(other.Extras);
        }

        public Type Component { get; set; }
        public string Action { get; private set; }
        public Android.Net.Uri Data { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public Android.OS.Bundle Extras { get; private set; } = new Android.OS.Bundle();

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent AddCategory(string category) { categories.Add(category); return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { Extras.PutString(name, value); return this; }
        public Intent PutExtra(string name, int value) { Extras.PutInt(name, value); return this; }
        public Intent PutExtras(Android.OS.Bundle extras) { foreach (var pair in extras.Values) Extras.Values[pair.Key] = pair.Value; return this; }
        public void ReplaceExtras(Android.OS.Bundle extras) { Extras = new Android.OS.Bundle(extras); }
        public string GetStringExtra(string name) => Extras.GetString(name);
        public int GetIntExtra(string name, int defaultValue) => Extras.GetInt(name, defaultValue);

        /// <summary>Intent.filterEquals: action, data, component and categories; extras do not count.</summary>
        public bool FilterEquals(Intent other) =>
            other.Action == Action && Equals(other.Data, Data) && other.Component == Component && other.categories.SequenceEqual(categories);

        public override string ToString() =>
            (Component?.Name ?? Data?.ToString() ?? Action) + (Action != null && Component != null ? " (" + Action + ")" : "");
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string AlarmService = "alarm";
        public const string LayoutInflaterService = "layout_inflater";

        public Context() { }
        public Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        public string PackageName => PhoneState.PackageName;
        public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();
        public Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();
        public ContentResolver ContentResolver => PhoneState.ContentResolver;
        public Android.Content.PM.ApplicationInfo ApplicationInfo { get; } = new Android.Content.PM.ApplicationInfo();

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService: return PhoneState.NotificationManager;
                case AlarmService: return PhoneState.AlarmManager;
                case LayoutInflaterService: return new Android.Views.LayoutInflater(this);
                default: return null;
            }
        }

        /// <summary>app-specific external files folder, made on first use.</summary>
        public Java.IO.File GetExternalFilesDir(string type)
        {
            var path = Path.Combine(Android.OS.Environment.ExternalStorageDirectory.Path, "Android", "data", PackageName, "files", type ?? "");
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        /// <summary>
        /// Starts an installed activity; an http(s) address opens in the browser; anything else has no
        /// activity to handle it.
        /// </summary>
        public void StartActivity(Intent intent)
        {
            // This stub builds the activity and runs its OnCreate before StartActivity returns,
            // while Android starts it later. Android also throws when a non-activity context
            // starts an activity without the new-task flag, but this stub never checks the flags.
            if (intent.Component != null && typeof(Android.App.Activity).IsAssignableFrom(intent.Component)
                && PhoneState.Components.ContainsValue(intent.Component))
            {
                var activity = (Android.App.Activity)Activator.CreateInstance(intent.Component);
                activity.Intent = intent;
                Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
                PhoneState.Record("activity", "started " + intent.Component.Name + Describe(intent.Extras));
                activity.PerformCreate();
                return;
            }
            var scheme = intent.Data?.Scheme;
            if (scheme == "http" || scheme == "https")
            {
                PhoneState.Record("browser", "opened " + intent.Data);
                return;
            }
            throw new ActivityNotFoundException("No Activity found to handle Intent { " + intent + " }");
        }

        /// <summary>
        /// Delivers a broadcast: an explicit one to its installed receiver class, an implicit one to each
        /// installed receiver whose intent filter names its action.
        /// </summary>
        public void SendBroadcast(Intent intent)
        {
            // Each matched receiver class gets a new instance, and its OnReceive runs before
            // SendBroadcast returns, in list order. Android delivers broadcasts later, on the main
            // thread.
            var receivers = intent.Component != null
                ? PhoneState.Components.Values.Where(t => t == intent.Component)
                : PhoneState.ReceiverFilters.Where(f => f.Actions.Contains(intent.Action)).Select(f => f.Receiver);
            foreach (var type in receivers.ToList())
            {
                PhoneState.Record("broadcast", type.Name + (intent.Action != null ? " " + intent.Action : ""));
                ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Android.App.Application.Context, intent);
            }
        }

        internal static string Describe(Android.OS.Bundle extras) =>
            extras.Values.Count == 0 ? "" : " {" + string.Join(", ", extras.Values.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}
