using System;
using System.IO;
using Shared.Models;
using Xamarin.Essentials;

namespace Shared.Services
{
    public static class AppSettingsService
    {
        public static string LogFilePath => Path.Combine(FileSystem.AppDataDirectory, "AppLog.txt");

        /// <summary>
        /// Sets DaysLeft to the whole days from today to the departure date, not below 0, and the
        /// text the vertical widget shows.
        /// </summary>
        public static void CalcAndSetDaysLeftString()
        {
            var daysLeft = Math.Max(0, (AppSettings.DepartureDateAndTime.Date - DateTime.Today).Days);

            AppSettings.DaysLeft = daysLeft;
            AppSettings.DaysLeftCalculatedString = daysLeft + (daysLeft == 1 ? " Day Left" : " Days Left");
        }

        /// <summary>Appends the line to the app's log file when logging is on.</summary>
        public static void WriteLog(string line)
        {
            if (AppSettings.EnableLogging)
            {
                File.AppendAllText(LogFilePath, line + Environment.NewLine);
            }
        }
    }
}
