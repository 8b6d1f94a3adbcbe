// Stand-in: the host's part of an Android phone. Installs the app head as Android's build and installer do
// (manifest, [Application], [Activity], [BroadcastReceiver], [IntentFilter]), starts its process, and plays
// the user and the system: launching, booting, alarms, push messages, taps and widgets.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Runtime;
using Plugin.FirebasePushNotification;
using Shared.Interfaces;
using Shared.Models;
using Shared.Services;
using Stubs;
using Xamarin.Forms.Platform.Android;

namespace PhoneHost
{
    public class Phone
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        Type applicationType = typeof(Application);

        /// <summary>Installs the app with its data in dataDirectory, under its manifest's package or another.</summary>
        public Phone(string dataDirectory, string packageName = null)
        {
            var manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "AndroidManifest.xml")).Root;
            PhoneState.Reset(dataDirectory, packageName ?? (string)manifest.Attribute("package"));
            foreach (var permission in manifest.Elements("uses-permission"))
            {
                PhoneState.Permissions.Add((string)permission.Attribute(AndroidNs + "name"));
            }
            Install(typeof(SharedAndroid.MainApplication).Assembly, typeof(DisneyTrivia.Android.MainActivity).Assembly);
        }

        void Install(params Assembly[] assemblies)
        {
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()))
            {
                var name = Java.Lang.Class.FromType(type).Name;
                if (type.Name == "Resource" && type.DeclaringType == null) PhoneState.ResourceClasses.Add(type);
                if (type.GetCustomAttribute<ApplicationAttribute>() != null) applicationType = type;
                var activity = type.GetCustomAttribute<ActivityAttribute>();
                if (activity != null)
                {
                    PhoneState.Components[name] = type;
                    if (activity.MainLauncher) PhoneState.LauncherActivity = type;
                }
                var receiver = type.GetCustomAttribute<BroadcastReceiverAttribute>();
                if (receiver != null && receiver.Enabled)
                {
                    PhoneState.Components[name] = type;
                    foreach (var filter in type.GetCustomAttributes<IntentFilterAttribute>())
                    {
                        PhoneState.ReceiverFilters.Add((type, filter.Actions));
                    }
                }
            }
        }

        public string PackageName => PhoneState.PackageName;
        public Activity CurrentActivity => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;

        /// <summary>Runs an action on the main thread, then everything it set off there.</summary>
        public void Run(Action action)
        {
            PhoneState.Post(action);
            PhoneState.RunMainThread();
        }

        /// <summary>Starts the app's process, creating its Application, unless it runs already.</summary>
        public void StartProcess()
        {
            if (Application.Context != null) return;
            var application = (Application)Activator.CreateInstance(applicationType, IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
            Application.Context = application;
            PhoneState.Record("process", "started " + PhoneState.PackageName);
            Run(application.OnCreate);
        }

        public void Launch()
        {
            StartProcess();
            var intent = Application.Context.PackageManager.GetLaunchIntentForPackage(PackageName);
            Run(() => Application.Context.StartActivity(intent.AddFlags(ActivityFlags.NewTask)));
        }

        /// <summary>A restart: alarms, notifications and the app's process are gone, then boot completes.</summary>
        public void Boot()
        {
            // Alarms and notifications are cleared as a reboot clears them, while the data folder
            // and the home screen's widgets stay, as they do on a phone.
            PhoneState.AlarmManager.Alarms.Clear();
            PhoneState.NotificationManager.Posted.Clear();
            Application.Context = null;
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = null;
            StartProcess();
            if (PhoneState.Permissions.Contains("android.permission.RECEIVE_BOOT_COMPLETED"))
            {
                Run(() => Application.Context.SendBroadcast(new Intent().SetAction(Intent.ActionBootCompleted)));
            }
        }

        /// <summary>Sets an AppSettings member, as the app's settings page would.</summary>
        public void Set(string name, string value)
        {
            var property = typeof(AppSettings).GetProperty(name) ?? throw new ArgumentException("no setting " + name);
            var type = property.PropertyType;
            object converted =
                type == typeof(TimeSpan) ? TimeSpan.Parse(value, CultureInfo.InvariantCulture) :
                type == typeof(DateTime) ? DateTime.Parse(value, CultureInfo.InvariantCulture) :
                type == typeof(List<string>) ? value.Split(',', StringSplitOptions.RemoveEmptyEntries).ToList() :
                Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            property.SetValue(null, converted);
        }

        /// <summary>Fires the armed alarm of a receiver; false when none is armed.</summary>
        public bool Fire(string receiver)
        {
            // The first alarm armed for the receiver fires at once, whatever its trigger time,
            // whereas Android fires it only when that time comes; its trigger time then moves on
            // by one interval.
            var alarm = PhoneState.AlarmManager.Alarms.FirstOrDefault(a => a.Operation.Intent.Component?.Name == receiver);
            if (alarm == null) return false;
            StartProcess();
            alarm.TriggerAtMillis += alarm.IntervalMillis;
            Run(alarm.Operation.Send);
            return true;
        }

        /// <summary>A push message arrives with this payload.</summary>
        public void Push(IDictionary<string, object> payload)
        {
            StartProcess();
            Run(() => FirebasePushNotificationManager.Deliver(payload));
        }

        /// <summary>
        /// Taps a notification (by tag; an action by its title) or a widget ("widget-N"). Returns false
        /// where there is nothing to tap.
        /// </summary>
        public bool Tap(string tag, string action = null)
        {
            StartProcess();
            PendingIntent target;
            if (tag.StartsWith("widget-"))
            {
                var widget = PhoneState.AppWidgetManager.Widgets.FirstOrDefault(w => "widget-" + w.Id == tag);
                // A widget tap sends the first click intent found among the drawn views, where a
                // user on a phone picks which view to tap.
                target = widget?.Drawn?.Descendants().Select(v => v.ClickIntent).FirstOrDefault(i => i != null);
            }
            else
            {
                var posted = PhoneState.NotificationManager.Posted.FirstOrDefault(p => p.Key.Tag == tag);
                if (posted.Value == null) return false;
                target = action == null ? posted.Value.ContentIntent : posted.Value.Actions.FirstOrDefault(a => a.Title == action)?.Intent;
                if (action == null && posted.Value.AutoCancel) PhoneState.NotificationManager.Cancel(posted.Key.Tag, posted.Key.Id);
            }
            if (target == null) return false;
            Run(() =>
            {
                try
                {
                    target.Send();
                }
                catch (PendingIntent.CanceledException)
                {
                    PhoneState.Record("tap", "nothing happens: that intent was already used");
                }
            });
            return true;
        }

        /// <summary>Adds a widget to the home screen through the app, as its settings page does.</summary>
        public void AddWidget(string kind)
        {
            if (CurrentActivity == null) Launch();
            var label = kind == "vertical" ? "Vertical Widget (resizable)" : kind == "horizontal" ? "Horizontal Widget (fixed small)" : kind;
            Run(() => Xamarin.Forms.DependencyService.Get<IUpdateWidget>().AddWidgetToHomeScreen(label));
        }

        public string Alarms() => Lines(PhoneState.AlarmManager.Alarms.Select(a =>
            a.Operation.Intent.Component?.Name + " at " + DateTimeOffset.FromUnixTimeMilliseconds(a.TriggerAtMillis).LocalDateTime.ToString("yyyy-MM-dd HH:mm")
            + " every " + TimeSpan.FromMilliseconds(a.IntervalMillis)), "no alarms armed");

        public string Notifications() => Lines(PhoneState.NotificationManager.Posted.Select(p =>
            "[" + p.Key.Tag + "] #" + p.Key.Id + " on " + p.Value.ChannelId + ": \"" + p.Value.Title + "\""
            + (p.Value.Text != null ? " text \"" + p.Value.Text + "\"" : "") + (p.Value.Style != null ? ", " + p.Value.Style : "")
            + (p.Value.Actions.Count > 0 ? ", actions: " + string.Join(", ", p.Value.Actions.Select(a => a.Title)) : "")), "no notifications");

        public string Widgets() => Lines(PhoneState.AppWidgetManager.Widgets.Select(w =>
            "widget-" + w.Id + " " + w.Provider + (w.Drawn == null ? " (not drawn)" :
                Environment.NewLine + string.Join(Environment.NewLine, w.Drawn.Descendants().Where(v => v.Id != 0).Select(v => "  " + v.Describe())))), "no widgets");

        public string Screen()
        {
            if (CurrentActivity == null) return "home screen";
            var renderers = (CurrentActivity as FormsAppCompatActivity)?.Renderers ?? new List<ViewRenderer>();
            return CurrentActivity.GetType().Name + Environment.NewLine + Lines(renderers.Select(r =>
            {
                var banner = r.Element as Shared.CustomControls.AdBanner;
                return "  " + r.Element.GetType().Name + (banner != null ? " (" + banner.AdBannerSize + ", " + banner.AdBannerType + ")" : "")
                       + " -> " + r.GetType().Name + ": " + (r.Control?.Describe() ?? "no native view");
            }), "  no elements");
        }

        static readonly string[] LogKinds = { "toast", "analytics", "crash", "share", "browser", "consent" };

        public string Log()
        {
            var log = Lines(PhoneState.Events.Where(e => LogKinds.Any(k => e.StartsWith(k + ":"))), "nothing logged");
            var file = AppSettingsService.LogFilePath;
            return log + (File.Exists(file) ? Environment.NewLine + "app log file:" + Environment.NewLine + File.ReadAllText(file).TrimEnd() : "");
        }

        static string Lines(IEnumerable<string> lines, string none)
        {
            var list = lines.ToList();
            return list.Count == 0 ? none : string.Join(Environment.NewLine, list);
        }

        /// <summary>Runs one prompt line and returns what it printed, then what it set off.</summary>
        public string Execute(string line)
        {
            var words = Split(line);
            if (words.Count == 0) return "";
            var from = PhoneState.Events.Count;
            string output;
            try
            {
                output = Command(words[0], words.Skip(1).ToList());
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is InvalidCastException)
            {
                output = "error: " + ex.Message;
            }
            var happened = PhoneState.Events.Skip(from).ToList();
            var text = new StringBuilder(output);
            foreach (var e in happened) text.Append((text.Length > 0 ? Environment.NewLine : "") + "  > " + e);
            return text.ToString();
        }

        string Command(string command, List<string> args)
        {
            switch (command)
            {
                case "launch": Launch(); return "";
                case "boot": Boot(); return "";
                case "set" when args.Count == 2:
                    Set(args[0], args[1]);
                    var value = typeof(AppSettings).GetProperty(args[0]).GetValue(null);
                    return args[0] + " = " + (value is IEnumerable<string> list ? string.Join(",", list) : value);
                case "alarms": return Alarms();
                case "fire" when args.Count == 1: return Fire(args[0]) ? "" : "no alarm armed for " + args[0];
                case "push":
                    Push(args.Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => (object)(p.Length > 1 ? p[1] : "")));
                    return "";
                case "notifications": return Notifications();
                case "tap" when args.Count >= 1: return Tap(args[0], args.Count > 1 ? string.Join(" ", args.Skip(1)) : null) ? "" : "nothing to tap: " + args[0];
                case "widget" when args.Count == 2 && args[0] == "add": AddWidget(args[1]); return "";
                case "widgets": return Widgets();
                case "screen": return Screen();
                case "log": return Log();
                default: return "commands: launch, boot, set NAME VALUE, alarms, fire RECEIVER, push KEY=VALUE ..., notifications, tap TAG [ACTION], widget add vertical|horizontal, widgets, screen, log, quit";
            }
        }

        /// <summary>Splits at spaces; double quotes keep spaces in a word (also after KEY=).</summary>
        static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (var c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (c == ' ' && !quoted)
                {
                    if (any) words.Add(word.ToString());
                    word.Clear();
                    any = false;
                }
                else { word.Append(c); any = true; }
            }
            if (any) words.Add(word.ToString());
            return words;
        }
    }
}
