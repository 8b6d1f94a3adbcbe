/*
 * Countdown reminders are rebuilt from code on each read, with their remind-me-later times merged
 * in from Preferences. Blog posts are kept as one JSON list under BlogPostsKey. Delivered flags
 * and remind-me-later times use per-NameId keys, so a reminder and a post with the same NameId
 * share that state. ConvertNewBlogPostsToNotifications fills the stored list from the feed, and
 * CheckForNotifications reads it together with the reminders to pick what to post. No code here
 * sets a delivered flag, so a caller that does not call SetNotificationDelivered after posting
 * gets the same notification again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml;
using Shared.Enums;
using Shared.Interfaces;
using Shared.Models;
using Shared.Notifications;
using Shared.Notifications.DWorldNotifications.BlogNews;
using Xamarin.Essentials;

namespace Shared.Services
{
    /// <summary>
    /// The notification store: the countdown reminders and the stored blog posts, with their delivered
    /// and remind-me-later state kept in Preferences.
    /// </summary>
    public class NotificationAppService
    {
        const string BlogPostsKey = "BlogPostNotifications";

        /// <summary>
        /// A fresh list is built on each call, so setting NotificationRemindMeLater on these
        /// objects is never saved; only SetNotificationRemindMeLater stores it.
        /// </summary>
        static List<NotificationBase> Reminders() => new List<NotificationBase>
        {
            Reminder("HundredDaysLeft", 100, "100 Days To Go!", "Only 100 days left in your countdown."),
            Reminder("ThirtyDaysLeft", 30, "30 Days To Go!", "One month left: time to plan the days."),
            Reminder("OneWeekLeft", 7, "1 Week To Go!", "One week left: check your packing list."),
            Reminder("OneDayLeft", 1, "Tomorrow Is The Day!", "One day left: have a great trip."),
            new NotificationBase
            {
                NameId = "CountdownEnded", Name = "CountdownEnded", DaysLeftToNotify = 0,
                NotificationType = NotificationTypeEnum.ExpirationNotification,
                MessageTitle = "Your Countdown Has Ended", MessageDescription = "Set a new date to start a new countdown."
            }
        };

        /// <summary>
        /// NameId and Name hold the same value for each reminder.
        /// </summary>
        static NotificationBase Reminder(string nameId, int daysLeft, string title, string description) => new NotificationBase
        {
            NameId = nameId, Name = nameId, DaysLeftToNotify = daysLeft, NotificationType = NotificationTypeEnum.Recurring,
            MessageTitle = title, MessageDescription = description
        };

        /// <summary>The reminders, with their remind-me-later times, then the stored blog posts.</summary>
        public static List<NotificationBase> GetNotificationList()
        {
            var list = Reminders();
            foreach (var reminder in list)
            {
                // Null when no time is stored for that NameId.
                reminder.NotificationRemindMeLater = GetNotificationRemindMeLater(reminder.NameId);
            }
            // Reminders come first, in the fixed order 100, 30, 7, 1, then 0 days.
            list.AddRange(GetBlogPosts());
            return list;
        }

        /// <summary>
        /// Returns the reminder that is due: one whose remind-me-later time has passed (once), else the
        /// reminder of the current days-left window if it was not delivered. Sets blogNotification to the
        /// first undelivered blog post. During quiet hours both are null.
        /// </summary>
        public INotification CheckForNotifications(out BlogPostNotificationModel blogNotification)
        {
            // Assigned first because an out parameter must be set on every path, including the
            // quiet-time return.
            blogNotification = null;
            if (IsQuietTime())
            {
                return null;
            }

            var list = GetNotificationList();
            // The first stored post whose delivered flag is false, in the order the posts were
            // added.
            blogNotification = list.OfType<BlogPostNotificationModel>().FirstOrDefault(b => !GetNotificationDelivered(b.NameId));

            var reminders = list.Where(n => !(n is BlogPostNotificationModel)).ToList();
            // A null time compares false with <=, so only reminders whose time has already passed
            // match; the first in list order wins.
            var remindNow = reminders.FirstOrDefault(n => n.NotificationRemindMeLater <= DateTime.Now);
            if (remindNow != null)
            {
                // Clearing the time before returning keeps the same reminder from being returned
                // on the next check.
                SetNotificationRemindMeLater(remindNow.NameId, null);
                return remindNow;
            }

            // Picks the smallest threshold at or above DaysLeft. With DaysLeft 20 this is
            // ThirtyDaysLeft (30), with 0 it is CountdownEnded, and with 150 there is none.
            var current = reminders.OrderBy(n => n.DaysLeftToNotify).FirstOrDefault(n => n.DaysLeftToNotify >= AppSettings.DaysLeft);
            // Once that reminder's delivered flag is set, null is returned until DaysLeft drops
            // into the next window.
            return current != null && !GetNotificationDelivered(current.NameId) ? current : null;
        }

        /// <summary>The quiet window of NoNotifyStart to NoNotifyFinish, which may wrap past midnight.</summary>
        static bool IsQuietTime()
        {
            TimeSpan start = AppSettings.NoNotifyStart;
            TimeSpan end = AppSettings.NoNotifyFinish;
            TimeSpan now = DateTime.Now.TimeOfDay;

            // Both ends are inclusive. With 22:00 to 07:00, start is later than end, so it is
            // quiet unless now lies strictly between 07:00 and 22:00: 23:30 and 06:00 are quiet,
            // 12:00 is not. Equal start and end take the wrapping branch and make the whole day
            // quiet.
            return start < end ? start <= now && now <= end : !(end < now && now < start);
        }

        /// <summary>Stores a blog post unless one with its NameId is stored already.</summary>
        public static Task CreateBlogNotification(BlogPostNotificationModel blogNotification)
        {
            // The whole list is read, appended to and written back under one key. The returned
            // task is already complete because the work is synchronous.
            var posts = GetBlogPosts();
            // Duplicates are matched by NameId only, so a changed post with a known NameId is not
            // updated.
            if (!posts.Any(p => p.NameId == blogNotification.NameId))
            {
                posts.Add(blogNotification);
                Preferences.Set(BlogPostsKey, JsonSerializer.Serialize(posts));
            }
            return Task.CompletedTask;
        }

        /// <summary>Reads the blog feed and stores each post that is neither viewed nor stored yet.</summary>
        public static void ConvertNewBlogPostsToNotifications()
        {
            List<BlogPostNotificationModel> posts;
            try
            {
                // Only the three listed exception types are caught; they are logged and nothing is
                // stored. Any other exception propagates to the caller.
                posts = RssService.GetBlogPosts(AppSettings.BlogFeedUrl);
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is XmlException || ex is InvalidOperationException)
            {
                LoggerService.LogMessage("NotificationAppService", "The blog feed could not be read", ex);
                return;
            }

            var viewed = RssService.ViewedBlogTitles;
            // Posts already viewed, such as one opened from a notification, are skipped.
            // CreateBlogNotification drops the rest that are already stored, reading and writing
            // the list once per post.
            foreach (var post in posts.Where(p => !viewed.Contains(p.NameId)))
            {
                CreateBlogNotification(post);
            }
        }

        /// <summary>
        /// An empty list when nothing is stored.
        /// </summary>
        static List<BlogPostNotificationModel> GetBlogPosts() =>
            JsonSerializer.Deserialize<List<BlogPostNotificationModel>>(Preferences.Get(BlogPostsKey, "[]"));

        public static void SetNotificationDelivered(string nameId, bool delivered)
        {
            Preferences.Set("NotificationDelivered_" + nameId, delivered);
        }

        public static bool GetNotificationDelivered(string nameId)
        {
            return Preferences.Get("NotificationDelivered_" + nameId, false);
        }

        /// <summary>Null clears the time.</summary>
        public static void SetNotificationRemindMeLater(string nameId, DateTime? remindMeLater)
        {
            if (remindMeLater == null)
            {
                // Removing the key, rather than storing a value, is what makes
                // GetNotificationRemindMeLater return null.
                Preferences.Remove("NotificationRemindMeLater_" + nameId);
            }
            else
            {
                Preferences.Set("NotificationRemindMeLater_" + nameId, remindMeLater.Value);
            }
        }

        public static DateTime? GetNotificationRemindMeLater(string nameId)
        {
            // The MinValue default is never returned, because the key is checked first.
            return Preferences.ContainsKey("NotificationRemindMeLater_" + nameId)
                ? Preferences.Get("NotificationRemindMeLater_" + nameId, DateTime.MinValue)
                : (DateTime?)null;
        }
    }
}
