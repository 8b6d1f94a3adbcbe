/*
 * Two preference-backed values for the packing list PDF. The file name defaults to
 * PackingList.pdf. The stored path is an empty string until one is set.
 */
using Xamarin.Essentials;

namespace Shared.Models
{
    /// <summary>Where the packing list PDF is written, kept in Preferences.</summary>
    public static class PdfSettings
    {
        public static string PdfFileNameWithExtension
        {
            get => Preferences.Get(nameof(PdfFileNameWithExtension), "PackingList.pdf");
            set => Preferences.Set(nameof(PdfFileNameWithExtension), value);
        }

        public static string PackingListPdfFilePath
        {
            get => Preferences.Get(nameof(PackingListPdfFilePath), "");
            set => Preferences.Set(nameof(PackingListPdfFilePath), value);
        }
    }
}
