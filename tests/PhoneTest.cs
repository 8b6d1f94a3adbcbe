/*
 * Provides the base that the test classes derive from, plus a small HTTP server. PhoneTest gives
 * each test a new Phone on a GUID-named temp folder that Dispose deletes, and adds readers over
 * the shared PhoneState: the event log filtered by kind, posted notifications by tag, and drawn
 * widget views. SetQuietHours places the configured quiet window relative to the current clock,
 * and Jpeg makes blank images to serve. LocalServer binds a free loopback port and answers from
 * its Files map on a background loop until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Android.Views;
using Android.Widget;
using PhoneHost;
using Shared.Models;
using SkiaSharp;
using Stubs;

// The phone's state is one per process, as on a device.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>A freshly installed phone with a data folder of its own, for one test.</summary>
    public abstract class PhoneTest : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each test's files apart, since xUnit creates a new
        /// instance for each test.
        /// </summary>
        protected readonly string DataDirectory = Path.Combine(Path.GetTempPath(), "phone-test-" + Guid.NewGuid().ToString("N"));
        protected readonly Phone Phone;

        protected PhoneTest(string packageName = null)
        {
            Phone = new Phone(DataDirectory, packageName);
        }

        public void Dispose()
        {
            Directory.Delete(DataDirectory, true);
        }

        /// <summary>
        /// Events are logged as kind: text; matching on the colon keeps one kind from matching
        /// another kind whose name merely begins with it.
        /// </summary>
        protected static List<string> Events(string kind) => PhoneState.Events.Where(e => e.StartsWith(kind + ":")).ToList();

        /// <summary>Puts now inside or outside the quiet hours, whatever the time of day.</summary>
        protected static void SetQuietHours(bool now)
        {
            var hour = DateTime.Now.TimeOfDay.TotalHours;
            // At 10:30 (hour 10.5), inside gives 09:30 to 11:30 and outside gives 11:30 to 12:30.
            // The % 24 wraps past midnight, so at 23:30 inside gives 22:30 to 00:30.
            AppSettings.NoNotifyStart = TimeSpan.FromHours((hour + (now ? 23 : 1)) % 24);
            AppSettings.NoNotifyFinish = TimeSpan.FromHours((hour + (now ? 1 : 2)) % 24);
        }

        protected static Android.App.Notification Posted(string tag) =>
            PhoneState.NotificationManager.Posted.FirstOrDefault(p => p.Key.Tag == tag).Value;

        protected static View WidgetView(int index, int viewId) =>
            PhoneState.AppWidgetManager.Widgets[index].Drawn.FindViewById<View>(viewId);

        protected static string WidgetText(int index, int viewId) => ((TextView)WidgetView(index, viewId)).Text;

        protected static byte[] Jpeg(int width, int height)
        {
            using var bitmap = new SKBitmap(width, height);
            using var image = SKImage.FromBitmap(bitmap);
            // The bitmap is left blank; only its size and the JPEG format matter.
            return image.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
        }
    }

    /// <summary>A web server on this machine serving fixed files.</summary>
    public sealed class LocalServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public Dictionary<string, byte[]> Files { get; } = new Dictionary<string, byte[]>();
        public string Url { get; }

        public LocalServer()
        {
            // Port 0 lets the system pick a free port; the probe is stopped so that HttpListener
            // can take the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener makes this call throw, which ends the loop.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // Request paths must match Files keys exactly, including the leading slash; any
                // other path gets a 404 with an empty body.
                if (Files.TryGetValue(context.Request.Url.AbsolutePath, out var body)) context.Response.OutputStream.Write(body);
                else context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }

        public static byte[] Feed(params string[] titles) => System.Text.Encoding.UTF8.GetBytes(
            "<rss><channel>" + string.Concat(titles.Select(t => "<item><title>" + t + "</title><link>https://blog.example/" + t.Length
                                                                 + "</link><description>About " + t + "</description></item>")) + "</channel></rss>");

        public void Dispose() => listener.Close();
    }
}
