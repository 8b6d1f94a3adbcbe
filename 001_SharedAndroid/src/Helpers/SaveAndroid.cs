using System;
using System.IO;
using System.Threading.Tasks;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Java.IO;
using Shared;
using Shared.Models;
using Xamarin.Forms.Platform.Android;
using Path = System.IO.Path;

[assembly: Xamarin.Forms.Dependency(typeof(SharedAndroid.Helpers.SaveAndroid))]
namespace SharedAndroid.Helpers
{
    public class SaveAndroid : ISave
    {
        /// <summary>
        /// Saves the PDF under a fixed name and records its path in
        /// PdfSettings.PackingListPdfFilePath.
        /// </summary>
        public async Task SavePdf(MemoryStream stream)
        {
            var path = "";

            if (ContextCompat.CheckSelfPermission(Xamarin.Forms.Forms.Context, Manifest.Permission.WriteExternalStorage) != Permission.Granted)
            {
                // The permission request is asynchronous and is not awaited, so the write below
                // can run before the user answers.
                ActivityCompat.RequestPermissions((Android.App.Activity)Xamarin.Forms.Forms.Context, new string[] { Manifest.Permission.WriteExternalStorage }, 1);
            }

            if (Android.OS.Environment.IsExternalStorageEmulated)
            {
                // "DirectoryPictures" is used as a literal folder name inside the app-specific
                // external files directory.
                path = Xamarin.Forms.Forms.Context.GetExternalFilesDir("DirectoryPictures").ToString();
            }
            else
            {
                path = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "CountdownPdfs");
            }

            //Clear all files from path before saving outgoing pdf
            if (Directory.Exists(path))
            {
                // The whole folder is deleted, including any file already in it, so only one PDF
                // ever remains in it.
                Directory.Delete(path, true);
            }

            Directory.CreateDirectory(path);

            var file = new Java.IO.File(path, PdfSettings.PdfFileNameWithExtension);

            if (file.Exists()) file.Delete();

            var fileOutputStream = new FileOutputStream(file);
            fileOutputStream.Write(stream.ToArray());
            fileOutputStream.Flush();
            fileOutputStream.Close();
            if (file.Exists())
            {
                // The stored path is updated only when the file exists after writing. Otherwise it
                // keeps its previous value.
                PdfSettings.PackingListPdfFilePath = file.Path;
            }

        }

        /// <summary>
        /// Saves File to App Data Directory (Used for all the Emoji Images)
        /// </summary>
        /// <param name="name"></param>
        /// <param name="data"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public string SavePicture(string name, Stream data, string location = "temp")
        {
            // Files go to a subfolder of the app data directory, "temp" by default.
            // CreateDirectory does nothing if the folder is already there.
            var path = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, location);
            var directory = Directory.CreateDirectory(path);

            var filePath = Path.Combine(path, name);


            byte[] bArray = new byte[data.Length];
            // Create truncates an existing file, so no old trailing bytes remain after the new data.
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                using (data)
                {
                    // The data stream needs a known Length and is disposed here. A Read may return
                    // fewer bytes than asked, so it is repeated until the array is full or the
                    // stream ends.
                    int read = 0, count;
                    while (read < bArray.Length && (count = data.Read(bArray, read, bArray.Length - read)) > 0) read += count;
                }

                int length = bArray.Length;
                fs.Write(bArray, 0, length);
            }

            return filePath;
        }

        public string Save(MemoryStream stream)
        {
            // With storage that is not emulated, the folder below is made in the app data
            // directory, as SavePdf does.
            string path = Xamarin.Essentials.FileSystem.AppDataDirectory;
            string fileName = "SavedDocument.pdf";
            if (Android.OS.Environment.IsExternalStorageEmulated)
            {
                path = Android.OS.Environment.ExternalStorageDirectory.ToString();
            }

            var myDir = new Java.IO.File(path + "/Syncfusion");

            // Mkdir makes only the last folder and returns false if it already exists.
            myDir.Mkdir();
            var file = new Java.IO.File(myDir, fileName);
            string txt = file.Path;

            if (file.Exists()) file.Delete();

            var fileOutputStream = new FileOutputStream(file);
            fileOutputStream.Write(stream.ToArray());

            path = file.Path;
            fileOutputStream.Flush();
            fileOutputStream.Close();
            return txt;
        }
    }
}
