// Stand-in: Microsoft.AppCenter (not served). Start, Analytics.TrackEvent and Crashes.TrackError are kept as
// records that the phone's log prints.
using System;
using System.Collections.Generic;
using System.Linq;
using Stubs;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static bool Configured { get; private set; }

        public static void Start(string appSecret, params Type[] services)
        {
            if (Configured) return;
            Configured = true;
            PhoneState.Record("appcenter", "started " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            PhoneState.Record("analytics", name + (properties == null ? "" : " {" + string.Join(", ", properties.Select(p => p.Key + ": " + p.Value)) + "}"));
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        /// <summary>
        /// Properties are left out of the record; App Center attaches them to the error report.
        /// </summary>
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            PhoneState.Record("crash", exception.GetType().Name + ": " + exception.Message);
    }
}
