/*
 * Formats a tagged message into the app log, adding the exception text when one is given. Nothing
 * is written unless logging is enabled.
 */
using System;

namespace Shared.Services
{
    public static class LoggerService
    {
        public static void LogMessage(string tag, string message, Exception exception)
        {
            AppSettingsService.WriteLog(tag + ": " + message + (exception == null ? "" : " " + exception));
        }
    }
}
