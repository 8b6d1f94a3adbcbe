/*
 * Fetches an RSS feed over one shared HttpClient and turns each item into a blog post
 * notification. It also downloads images as raw bytes and keeps the titles of viewed posts as a
 * JSON array in Xamarin.Essentials Preferences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using Shared.Enums;
using Shared.Notifications.DWorldNotifications.BlogNews;
using Xamarin.Essentials;

namespace Shared.Services
{
    /// <summary>The blog's RSS feed and the posts the user has viewed.</summary>
    public static class RssService
    {
        static readonly HttpClient client = new HttpClient();

        /// <summary>Titles of the posts already viewed, kept in Preferences.</summary>
        public static List<string> ViewedBlogTitles
        {
            // Each read parses the stored JSON anew, so adding to the returned list saves nothing
            // until the whole list is assigned back. With nothing stored, the read gives an empty
            // list.
            get => JsonSerializer.Deserialize<List<string>>(Preferences.Get(nameof(ViewedBlogTitles), "[]"));
            set => Preferences.Set(nameof(ViewedBlogTitles), JsonSerializer.Serialize(value));
        }

        public static async Task<byte[]> DownloadImageAsync(string url)
        {
            return await client.GetByteArrayAsync(url);
        }

        /// <summary>Reads the feed's items, waiting for the download, as blog post notifications.</summary>
        public static List<BlogPostNotificationModel> GetBlogPosts(string feedUrl)
        {
            var feed = XDocument.Parse(client.GetStringAsync(feedUrl).GetAwaiter().GetResult());

            // A missing element casts to null. A pubDate that is absent or can't be parsed falls
            // back to today's date at midnight.
            return feed.Descendants("item").Select(item => new BlogPostNotificationModel
            {
                NameId = (string)item.Element("title"),
                Name = (string)item.Element("title"),
                MessageTitle = (string)item.Element("title"),
                MessageDescription = (string)item.Element("description"),
                NotificationType = NotificationTypeEnum.BlogPostNotification,
                PostUrl = (string)item.Element("link"),
                PublishDate = DateTime.TryParse((string)item.Element("pubDate"), out var published) ? published : DateTime.Today
            }).ToList();
        }
    }
}
