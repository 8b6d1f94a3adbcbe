/*
 * Drives the countdown app's notification paths on a simulated phone and checks what gets posted,
 * stored, marked delivered and re-armed. PushTests hands payloads to the phone's push and reads
 * the posted notification back by tag, with the payload image served by a LocalServer.
 * NotificationAlarmTests launches the app, fires the alarm receivers and taps notification
 * actions. NotificationStoreTests calls NotificationAppService directly to pin the rules the
 * alarms depend on. Before each check, quiet hours are set relative to the current clock, and
 * results are read from the shared PhoneState log and notification list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AndroidX.Core.App;
using Shared.Enums;
using Shared.Interfaces;
using Shared.Models;
using Shared.Notifications.DWorldNotifications.BlogNews;
using Shared.Services;
using Stubs;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Built for the countdown package, under which a push reaches a handler;
    /// AnotherPackageDoesNotSetUpPush shows that the default package drops it.
    /// </summary>
    public class PushTests : PhoneTest, IDisposable
    {
        readonly LocalServer server = new LocalServer();

        public PushTests() : base("privatra.development.DisneyCountdown")
        {
            // Each Payload points at this 640 by 480 JPEG, so the posted big picture's width can
            // be checked against 640.
            server.Files["/castle.jpg"] = Jpeg(640, 480);
        }

        /// <summary>
        /// Re-implements IDisposable so xUnit calls this method: it closes the server's listener,
        /// then the unqualified Dispose() call reaches PhoneTest's public Dispose, which deletes
        /// the data folder.
        /// </summary>
        void IDisposable.Dispose()
        {
            server.Dispose();
            Dispose();
        }

        /// <summary>
        /// Payloads differ only by title, which is also the name under which the delivered flag is
        /// read back.
        /// </summary>
        Dictionary<string, object> Payload(string title) => new Dictionary<string, object>
        {
            { "title", title }, { "body", "Fireworks are back" }, { "image", server.Url + "castle.jpg" }, { "url", "https://blog.example/post" }
        };

        [Fact]
        public void APushPostsABigPictureOnTheDefaultChannelOnce()
        {
            // Moves quiet hours away from now so the push posts at once instead of being stored.
            SetQuietHours(false);

            // The same title is pushed twice; the test then expects the title marked delivered and
            // only one notification event in the log.
            Phone.Push(Payload("Fireworks Return"));
            Phone.Push(Payload("Fireworks Return"));

            var notification = Posted("");
            Assert.Equal("FirbasePushNotificationChannel", notification.ChannelId);
            // The image is fetched from the local server and attached at its full 640 width.
            var picture = Assert.IsType<NotificationCompat.BigPictureStyle>(notification.Style);
            Assert.Equal(640, picture.Picture.Width);
            Assert.True(NotificationAppService.GetNotificationDelivered("Fireworks Return"));
            Assert.Single(Events("notification"));

            // A title key with no string resource keeps the plain title.
            var payload = Payload("Ice Show");
            payload["title_loc_key"] = "no_such_string";
            // This third push has a new title, so the delivered flag of the earlier one does not
            // hold it back.
            Phone.Push(payload);
            Assert.Equal("Ice Show", Posted("").Title);
        }

        [Fact]
        public void DuringQuietHoursThePostIsStoredAndALaterAlarmPostsIt()
        {
            // With now inside quiet hours the push is not posted; it is stored as a blog post
            // whose image bytes are already filled in.
            SetQuietHours(true);
            Phone.Push(Payload("Night Parade"));

            Assert.Empty(Events("notification"));
            Assert.NotNull(NotificationAppService.GetNotificationList().OfType<BlogPostNotificationModel>().Single().PostImageByteArray);

            // Once quiet hours are moved away, firing the notification alarm's receiver posts the
            // stored item under its title as tag, still with its big picture; Fire must also
            // return true.
            SetQuietHours(false);
            Assert.True(Phone.Fire("AlarmNotificationServiceReceiver"));

            Assert.IsType<NotificationCompat.BigPictureStyle>(Posted("Night Parade").Style);
        }

        [Fact]
        public void AnotherPackageDoesNotSetUpPush()
        {
            // A second phone on the same folder with no package name uses the default package,
            // which never initializes push, so the stub's Deliver logs the drop instead of calling
            // a handler.
            var phone = new PhoneHost.Phone(DataDirectory);
            phone.Push(Payload("Fireworks Return"));

            Assert.Contains("push: message dropped: push is not initialized", PhoneState.Events);
        }
    }

    public class NotificationAlarmTests : PhoneTest
    {
        [Fact]
        public void TheDueReminderIsPostedWithItsActionsOnceAndTheAlarmsReArmed()
        {
            // Seven days left falls in the one-week window, so the due reminder is OneWeekLeft.
            AppSettings.DaysLeft = 7;
            SetQuietHours(false);
            Phone.Launch();
            // Launch already arms alarms, so the count is taken as a baseline and only its growth
            // is asserted.
            var armed = Events("alarm").Count;

            // The first fire posts the reminder and marks it delivered, so the second finds
            // nothing due; the single notification event checks this.
            Phone.Fire("AlarmNotificationServiceReceiver");
            Phone.Fire("AlarmNotificationServiceReceiver");

            Assert.Equal(new[] { "Suspend 2 Hours", "More Info" }, Posted("OneWeekLeft").Actions.Select(a => a.Title));
            Assert.Single(Events("notification"));
            // Each fire re-arms the alarms, and the two fires together add twelve alarm events to
            // the baseline.
            Assert.Equal(armed + 12, Events("alarm").Count);
        }

        [Fact]
        public void SuspendingPostponesTheReminderTwoHours()
        {
            AppSettings.DaysLeft = 7;
            SetQuietHours(false);
            Phone.Launch();
            // The reminder is posted first so its Suspend 2 Hours action can be tapped; the tap
            // removes the post, shows the toast and records a remind-me-later time.
            Phone.Fire("AlarmNotificationServiceReceiver");

            Phone.Tap("OneWeekLeft", "Suspend 2 Hours");

            Assert.Null(Posted("OneWeekLeft"));
            Assert.Contains(Events("toast"), t => t.Contains("\"Notification Postponed 2 Hours\""));
            var remindAt = NotificationAppService.GetNotificationRemindMeLater("OneWeekLeft").Value;
            // The time was set just before this read, so it lies slightly under two hours from
            // now: the window runs from 119 to 120 minutes.
            Assert.InRange(remindAt - DateTime.Now, TimeSpan.FromMinutes(119), TimeSpan.FromMinutes(120));
        }

        [Fact]
        public void TheBlogAlarmPostsNewPostsUnlessTheyAreTurnedOff()
        {
            using var server = new LocalServer();
            server.Files["/feed"] = LocalServer.Feed("Castle Lights", "Ice Show");
            AppSettings.BlogFeedUrl = server.Url + "feed";
            AppSettings.SendNewBlogPostNotifications = false;
            SetQuietHours(false);
            Phone.Launch();

            // With new-post notifications turned off, the blog alarm posts nothing.
            Phone.Fire("AlarmCreateBlogNotificationsReceiver");
            Assert.Empty(Events("notification"));

            AppSettings.SendNewBlogPostNotifications = true;
            Phone.Fire("AlarmCreateBlogNotificationsReceiver");

            // The post's big text is the item's description, posted under the title as tag; the
            // same fire does not post Ice Show.
            Assert.Equal("About Castle Lights", ((NotificationCompat.BigTextStyle)Posted("Castle Lights").Style).Text);
            Assert.Null(Posted("Ice Show"));
        }

        [Fact]
        public void TheHelperResetsRemindersAndSendsByNameId()
        {
            Phone.Launch();
            var helper = Xamarin.Forms.DependencyService.Get<INotificationHelper>();
            NotificationAppService.CreateBlogNotification(new BlogPostNotificationModel
            {
                NameId = "Ice Show", MessageTitle = "Ice Show", NotificationType = NotificationTypeEnum.BlogPostNotification
            });

            // DebugBuildAndSendNotificationDependency sends reminders and the stored blog post
            // alike by NameId; an unknown name must not throw.
            helper.DebugBuildAndSendNotificationDependency("ThirtyDaysLeft");
            helper.DebugBuildAndSendNotificationDependency("CountdownEnded");
            helper.DebugBuildAndSendNotificationDependency("Ice Show");
            Assert.NotNull(Posted("ThirtyDaysLeft"));
            helper.DebugBuildAndSendNotificationDependency("NoSuchReminder");
            // A second reminder of the same type opens the app for itself, not for the first.
            helper.DebugBuildAndSendNotificationDependency("OneWeekLeft");
            Assert.True(Phone.Tap("OneWeekLeft"));
            Assert.Contains("renderNotificationName=OneWeekLeft", Events("activity").Last());

            // ResetNotificationsDependency clears ThirtyDaysLeft's flag but leaves CountdownEnded
            // and the blog post delivered; only the debug reset clears the blog post too.
            helper.ResetNotificationsDependency();
            Assert.False(NotificationAppService.GetNotificationDelivered("ThirtyDaysLeft"));
            Assert.True(NotificationAppService.GetNotificationDelivered("CountdownEnded"));
            Assert.True(NotificationAppService.GetNotificationDelivered("Ice Show"));

            helper.DebugResetAllNotificationsDependency();
            Assert.False(NotificationAppService.GetNotificationDelivered("Ice Show"));
        }
    }

    /// <summary>The notification store's rules, which the alarms rest on.</summary>
    public class NotificationStoreTests : PhoneTest
    {
        [Fact]
        public void TheReminderOfTheCurrentWindowIsDueUntilDelivered()
        {
            SetQuietHours(false);
            // CheckForNotifications returns the due reminder or null and hands any due blog post
            // through its out argument, which is discarded here.
            var service = new NotificationAppService();

            // Twenty days left lies in the thirty-day window; once that reminder is delivered,
            // nothing is due at twenty days.
            AppSettings.DaysLeft = 20;
            Assert.Equal("ThirtyDaysLeft", service.CheckForNotifications(out _).NameId);
            NotificationAppService.SetNotificationDelivered("ThirtyDaysLeft", true);
            Assert.Null(service.CheckForNotifications(out _));

            // Zero days left gives the expiration reminder, checked by type rather than by name.
            AppSettings.DaysLeft = 0;
            Assert.Equal(NotificationTypeEnum.ExpirationNotification, service.CheckForNotifications(out _).NotificationType);
        }

        [Fact]
        public void APassedRemindMeLaterTimeBringsTheReminderBackOnce()
        {
            SetQuietHours(false);
            // At fifty days the hundred-day reminder is already delivered, but its remind-me-later
            // time passed a minute ago, so the first check returns it and the second does not: the
            // check uses up the postponement.
            AppSettings.DaysLeft = 50;
            NotificationAppService.SetNotificationDelivered("HundredDaysLeft", true);
            NotificationAppService.SetNotificationRemindMeLater("HundredDaysLeft", DateTime.Now.AddMinutes(-1));
            var service = new NotificationAppService();

            Assert.Equal("HundredDaysLeft", service.CheckForNotifications(out _).NameId);
            Assert.Null(service.CheckForNotifications(out _));
        }

        [Fact]
        public void QuietHoursHoldBackRemindersAndBlogPosts()
        {
            // A stored blog post with only a NameId is enough to be due.
            NotificationAppService.CreateBlogNotification(new BlogPostNotificationModel { NameId = "Ice Show" });
            var service = new NotificationAppService();

            SetQuietHours(true);
            // Quiet hours hold back both outputs: the return value and the out blog post are null.
            Assert.Null(service.CheckForNotifications(out var blog));
            Assert.Null(blog);

            SetQuietHours(false);
            // Outside quiet hours the call gives a result, and the stored blog post comes through
            // the out argument.
            Assert.NotNull(service.CheckForNotifications(out blog));
            Assert.Equal("Ice Show", blog.NameId);
        }

        [Fact]
        public void TheFeedStoresEachPostThatIsNeitherViewedNorStored()
        {
            using var server = new LocalServer();
            server.Files["/feed"] = LocalServer.Feed("Castle Lights", "Ice Show", "Night Parade");
            AppSettings.BlogFeedUrl = server.Url + "feed";
            // Ice Show counts as viewed, so it is skipped; running the conversion twice checks
            // that posts already stored are not stored again, and the list keeps feed order.
            RssService.ViewedBlogTitles = new List<string> { "Ice Show" };

            NotificationAppService.ConvertNewBlogPostsToNotifications();
            NotificationAppService.ConvertNewBlogPostsToNotifications();

            Assert.Equal(new[] { "Castle Lights", "Night Parade" },
                         NotificationAppService.GetNotificationList().OfType<BlogPostNotificationModel>().Select(b => b.NameId));
        }

        [Fact]
        public void AnUnreachableFeedStoresNothing()
        {
            using var server = new LocalServer();
            // The server answers 404 for this path; the conversion must store nothing and must not
            // throw.
            AppSettings.BlogFeedUrl = server.Url + "missing";

            NotificationAppService.ConvertNewBlogPostsToNotifications();

            Assert.Empty(NotificationAppService.GetNotificationList().OfType<BlogPostNotificationModel>());
        }
    }
}
