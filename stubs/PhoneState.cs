// Stand-in: the phone's side of the Android platform. Holds the one installed app (package, data folder,
// installed components), the system services' state and the records the phone prints. stubs/Phone fills it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Stubs
{
    public static class PhoneState
    {
        public static string DataDirectory { get; private set; }
        public static string PackageName { get; set; }
        public static string ResourcesDirectory => Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>The app's generated Resource classes, read by Resources and LayoutInflater.</summary>
        public static List<Type> ResourceClasses { get; } = new List<Type>();
        /// <summary>Installed activities and receivers, by the name Java.Lang.Class gives them.</summary>
        public static Dictionary<string, Type> Components { get; } = new Dictionary<string, Type>();
        public static List<(Type Receiver, string[] Actions)> ReceiverFilters { get; } = new List<(Type, string[])>();
        public static HashSet<string> Permissions { get; } = new HashSet<string>();
        public static Type LauncherActivity { get; set; }

        /// <summary>Everything that happened, one line each, as "kind: text".</summary>
        public static List<string> Events { get; } = new List<string>();

        public static Android.App.NotificationManager NotificationManager { get; private set; }
        public static Android.App.AlarmManager AlarmManager { get; private set; }
        public static Android.Appwidget.AppWidgetManager AppWidgetManager { get; private set; }
        public static Android.Content.ContentResolver ContentResolver { get; private set; }
        public static List<Android.App.PendingIntent> PendingIntents { get; } = new List<Android.App.PendingIntent>();

        static readonly Queue<Action> mainThread = new Queue<Action>();
        static readonly MainThreadScheduler scheduler = new MainThreadScheduler();
        static readonly MainThreadContext context = new MainThreadContext();
        static int pendingOperations;
        static readonly List<(DateTime Due, Func<bool> Callback, TimeSpan Interval)> timers = new List<(DateTime, Func<bool>, TimeSpan)>();
        static readonly List<(DateTime Due, Func<bool> Callback, TimeSpan Interval)> repeating = new List<(DateTime, Func<bool>, TimeSpan)>();

        public static void Reset(string dataDirectory, string packageName)
        {
            DataDirectory = Path.GetFullPath(dataDirectory);
            Directory.CreateDirectory(DataDirectory);
            PackageName = packageName;
            ResourceClasses.Clear();
            Components.Clear();
            ReceiverFilters.Clear();
            Permissions.Clear();
            LauncherActivity = null;
            Events.Clear();
            PendingIntents.Clear();
            lock (mainThread) mainThread.Clear();
            pendingOperations = 0;
            timers.Clear();
            repeating.Clear();
            NotificationManager = new Android.App.NotificationManager();
            AlarmManager = new Android.App.AlarmManager();
            AppWidgetManager = new Android.Appwidget.AppWidgetManager();
            ContentResolver = new Android.Content.ContentResolver();
            Android.OS.Environment.IsExternalStorageEmulated = true;
            Android.App.Application.Context = null;
            Android.Gms.Ads.MobileAds.Reset();
            Xamarin.Google.UserMesssagingPlatform.UserMessagingPlatform.Reset();
            Plugin.FirebasePushNotification.FirebasePushNotificationManager.Reset();
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = null;
            Xamarin.Forms.Forms.Reset();
        }

        public static void Record(string kind, string text)
        {
            lock (Events) Events.Add(kind + ": " + text);
        }

        public static void Post(Action action)
        {
            lock (mainThread)
            {
                mainThread.Enqueue(action);
                Monitor.PulseAll(mainThread);
            }
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (mainThread) timers.Add((DateTime.Now + interval, callback, interval));
        }

        /// <summary>
        /// Runs the main thread until nothing is queued and no async void method started on it is still
        /// running, then each timer once when it falls due (waiting for it, as the phone would), so that
        /// what a command set off has finished when it returns. Tasks started on the main thread and await
        /// continuations come back to it, as on Android. An exception that escapes is the app's crash.
        /// </summary>
        public static void RunMainThread()
        {
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            lock (mainThread)
            {
                timers.AddRange(repeating);
                repeating.Clear();
            }
            try
            {
                while (RunNext()) { }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        static bool RunNext()
        {
            Action next = null;
            lock (mainThread)
            {
                if (mainThread.Count == 0 && pendingOperations > 0 && !Monitor.Wait(mainThread, TimeSpan.FromSeconds(30)))
                {
                    Record("crash", "the app did not answer for 30 seconds");
                    return false;
                }
                if (mainThread.Count > 0) next = mainThread.Dequeue();
            }
            if (next != null)
            {
                var task = new Task(next);
                task.RunSynchronously(scheduler);
                if (task.Exception != null) Record("crash", task.Exception.InnerException.GetType().Name + ": " + task.Exception.InnerException.Message);
                return true;
            }
            if (pendingOperations > 0) return true;

            (DateTime Due, Func<bool> Callback, TimeSpan Interval) timer;
            lock (mainThread)
            {
                if (timers.Count == 0) return false;
                timer = timers.OrderBy(t => t.Due).First();
                timers.Remove(timer);
            }
            var wait = timer.Due - DateTime.Now;
            if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            Post(() =>
            {
                // A repeating timer is kept for the next command rather than run again now.
                if (timer.Callback()) lock (mainThread) repeating.Add((DateTime.Now + timer.Interval, timer.Callback, timer.Interval));
            });
            return true;
        }

        class MainThreadScheduler : TaskScheduler
        {
            protected override void QueueTask(Task task) => Post(() => TryExecuteTask(task));
            protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued) => TryExecuteTask(task);
            protected override IEnumerable<Task> GetScheduledTasks() => Enumerable.Empty<Task>();
        }

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state) => PhoneState.Post(() => callback(state));
            public override void Send(SendOrPostCallback callback, object state) => callback(state);
            public override void OperationStarted() => Interlocked.Increment(ref pendingOperations);

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref pendingOperations);
                lock (mainThread) Monitor.PulseAll(mainThread);
            }
        }
    }
}
