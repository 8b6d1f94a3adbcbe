using System.Collections.Generic;

namespace Shared.Images
{
    /// <summary>The photos bundled with the app, by their drawable names.</summary>
    public static class MasterPhotos
    {
        public static List<string> AppPhotos { get; } = new List<string> { "photo_castle", "photo_fireworks", "photo_parade" };

        public static string GetCurrentAppDefaltImage()
        {
            return AppPhotos[0];
        }
    }
}
