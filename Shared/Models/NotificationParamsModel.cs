namespace Shared.Models
{
    /// <summary>What a push message about a blog post carries.</summary>
    public class NotificationParamsModel
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public string BigPictureUrl { get; set; }
        public string PostUrl { get; set; }
    }
}
