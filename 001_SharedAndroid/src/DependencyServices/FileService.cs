/*
 * Writes the contents of a stream to a file in a subfolder of the app data directory and returns
 * the file's full path. The folder is created if needed, and the passed stream is disposed once it
 * has been read.
 */
using System.IO;
using Android.Graphics;
using Shared.Interfaces;
using Shared.Models;

[assembly: Xamarin.Forms.Dependency(typeof(SharedAndroid.DependencyServices.FileService))]
namespace SharedAndroid.DependencyServices
{
    public class FileService : IFileService
    {
        public string SavePicture(string name, Stream data, string location = "temp")
        {
            var storagePath = Xamarin.Essentials.FileSystem.AppDataDirectory;
            var rootPath = Path.Combine(storagePath, location);
            Directory.CreateDirectory(rootPath);

            var localPath = Path.Combine(rootPath, name);
            // The buffer is sized from data.Length, so the stream must report its length; the
            // whole buffer is written even if the stream ends early.
            var imageData = new byte[data.Length];

            // FileMode.Create replaces any file already at that path.
            using (var fileStream = new FileStream(localPath, FileMode.Create))
            {
                using (data)
                {
                    // A Read may return fewer bytes than asked, so it is repeated until the array
                    // is full or the stream ends.
                    int read = 0, count;
                    while (read < imageData.Length && (count = data.Read(imageData, read, imageData.Length - read)) > 0) read += count;
                }

                var length = imageData.Length;
                fileStream.Write(imageData, 0, length);
            }

            return localPath;
        }
    }
}
