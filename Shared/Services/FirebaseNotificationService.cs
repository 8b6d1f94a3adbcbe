using System.Collections.Generic;
using Shared.Models;

namespace Shared.Services
{
    public static class FirebaseNotificationService
    {
        /// <summary>Reads a push payload's keys: title, body, image (a picture's address) and url (the post's).</summary>
        public static NotificationParamsModel ParseNotificationParams(IDictionary<string, object> parameters)
        {
            string Read(string key) => parameters.TryGetValue(key, out var value) ? value?.ToString() : null;

            return new NotificationParamsModel
            {
                Title = Read("title"),
                Body = Read("body"),
                BigPictureUrl = Read("image"),
                PostUrl = Read("url")
            };
        }
    }
}
