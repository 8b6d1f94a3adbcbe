/*
 * Tests the Android dependency services and ad renderers as the shared pages get them from
 * DependencyService, after a launched phone has registered them. ServiceTests covers image
 * resizing and sizing, saving files, screenshots, sharing, the asset base URL and the HTTP
 * handler, and reads the results back through files, decoded bitmaps or the PhoneState event log.
 * VideoAdTests checks interstitial and rewarded ads in test mode and with live ad units that fail,
 * counting load attempts in the ads log and failure reports in the analytics log.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Android.Graphics;
using Shared;
using Shared.Enums;
using Shared.Interfaces;
using Shared.Models;
using SharedAndroid.DependencyServices;
using SharedAndroid.Renderers;
using Stubs;
using Xunit;
using DependencyService = Xamarin.Forms.DependencyService;

namespace Tests
{
    /// <summary>The dependency services, reached as the shared pages reach them after launch.</summary>
    public class ServiceTests : PhoneTest
    {
        public ServiceTests()
        {
            Phone.Launch();
        }

        /// <summary>
        /// Decodes the whole image, so the size returned is the one the resize produced.
        /// </summary>
        static (int Width, int Height) Size(byte[] image)
        {
            var bitmap = BitmapFactory.DecodeByteArray(image, 0, image.Length);
            return (bitmap.Width, bitmap.Height);
        }

        [Fact]
        public void MediaServiceResizesKeepingTheAspectAndReadsSizesWithoutDecoding()
        {
            var media = DependencyService.Get<IMediaService>();

            // 4000 by 3000 in an 800 box: width binds, 800/4000 = 0.2, giving 800 by 600.
            Assert.Equal((800, 600), Size(media.ResizeImage(Jpeg(4000, 3000), 800, 800)));
            // 1000 by 500 in a 400 box scales by 0.4, giving 400 by 200.
            Assert.Equal((400, 200), Size(media.ResizeBitmapKeepAspect(Jpeg(1000, 500), 400, 400)));
            // A side within its limit does not keep the other side from shrinking to fit.
            Assert.Equal((241, 200), Size(media.ResizeBitmapKeepAspect(Jpeg(300, 250), 400, 200)));
            Assert.Equal((200, 241), Size(media.ResizeBitmapKeepAspect(Jpeg(250, 300), 200, 400)));

            var path = System.IO.Path.Combine(DataDirectory, "big.jpg");
            File.WriteAllBytes(path, Jpeg(4000, 3000));
            // These size readers are reached through the concrete class; they return bounds
            // options whose OutWidth, OutHeight and OutMimeType give the size and type.
            var fromPath = ((MediaService)media).GetImageSizeFromPath(path);
            var fromStream = ((MediaService)media).GetImageSizeFromStream(new MemoryStream(Jpeg(300, 200)));
            Assert.Equal((4000, 3000, "image/jpeg"), (fromPath.OutWidth, fromPath.OutHeight, fromPath.OutMimeType));
            Assert.Equal((300, 200), (fromStream.OutWidth, fromStream.OutHeight));
        }

        [Theory]
        [InlineData(200, 100, 400, 200)]  // a small landscape grows until a side meets its limit
        [InlineData(400, 100, 400, 100)]  // width already at the limit keeps its height
        [InlineData(300, 300, 400, 400)]  // a square counts as portrait and grows by height
        [InlineData(100, 900, 44, 400)]   // a tall portrait shrinks by height, truncating the width
        public void TheFitRulesKeepBothSidesWithinTheBox(int width, int height, int fitWidth, int fitHeight)
        {
            // The bitmap is made directly instead of decoded, and the box is fixed at 400 by 400.
            var fitted = new MediaService().ResizeBitmapKeepAspect(Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888), 400, 400);

            Assert.Equal((fitWidth, fitHeight), (fitted.Width, fitted.Height));
        }

        /// <summary>A stream that hands out one byte a read, as a network stream may.</summary>
        sealed class TrickleStream : MemoryStream
        {
            public TrickleStream(byte[] data) : base(data) { }
            /// <summary>
            /// Capping each read at one byte means a saver that reads only once gets just the first
            /// byte, so the full-content checks below show that it reads until the end.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 1));
        }

        [Fact]
        public void PicturesAreSavedUnderTheAppDataFolder()
        {
            // IFileService saves under the temp folder, while ISave takes the folder name as its
            // third argument.
            var first = DependencyService.Get<IFileService>().SavePicture("a.png", new TrickleStream(new byte[] { 1, 2, 3 }));
            var second = DependencyService.Get<ISave>().SavePicture("b.png", new TrickleStream(new byte[] { 4, 5 }), "emoji");

            Assert.Equal(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "temp", "a.png"), first);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(first));
            Assert.Equal(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "emoji", "b.png"), second);
            Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(second));
            // A shorter picture replaces a longer one whole.
            DependencyService.Get<ISave>().SavePicture("b.png", new MemoryStream(new byte[] { 6 }), "emoji");
            Assert.Equal(new byte[] { 6 }, File.ReadAllBytes(second));
        }

        [Fact]
        public async Task PdfsAreSavedToExternalStorage()
        {
            var save = DependencyService.Get<ISave>();
            // Four bytes are enough, because the checks compare bytes and not document structure.
            var pdf = new MemoryStream(new byte[] { 0x25, 0x50, 0x44, 0x46 });

            // SavePdf records its path in PdfSettings.PackingListPdfFilePath, under the trivia
            // package's external files folder; Save returns the path it wrote.
            await save.SavePdf(pdf);
            var document = save.Save(pdf);

            Assert.EndsWith("/Android/data/privatra.development.DisneyTrivia/files/DirectoryPictures/PackingList.pdf", PdfSettings.PackingListPdfFilePath);
            Assert.Equal(pdf.ToArray(), File.ReadAllBytes(PdfSettings.PackingListPdfFilePath));
            Assert.EndsWith("/sdcard/Syncfusion/SavedDocument.pdf", document);
            Assert.Equal(pdf.ToArray(), File.ReadAllBytes(document));

            // When external storage is not emulated, Save falls back to the app data folder.
            Android.OS.Environment.IsExternalStorageEmulated = false;
            Assert.Equal(System.IO.Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Syncfusion", "SavedDocument.pdf"), save.Save(pdf));
        }

        [Fact]
        public void AScreenshotIsAPngOfTheActivity()
        {
            var png = DependencyService.Get<IScreenshotService>().Capture();

            // The leading bytes mark the output as PNG, and decoding it gives the activity's 1080
            // by 1920 size.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, png.Take(4));
            Assert.Equal((1080, 1920), Size(png));
        }

        [Fact]
        public async Task SharesReachTheShareSheet()
        {
            var share = DependencyService.Get<IXamarinEssentialsShare>();

            // Each share logs one event with title, subject, text and uri; fields not set print as
            // empty quotes, and an unset uri leaves the line ending in a space.
            await share.ShareAppStoreListing();
            await share.ShareBlogPost(new Xamarin.Essentials.ShareTextRequest { Title = "Ice Show", Uri = "https://blog.example/ice" });
            await share.ShareNotification(new Xamarin.Essentials.ShareTextRequest { Text = "1 Week To Go!" });

            Assert.Equal(new[]
            {
                "share: title \"You should check out the Disney Trivia App!\" subject \"Disney Trivia\" text \"\" uri https://play.google.com/store/apps/details?id=privatra.development.DisneyTrivia",
                "share: title \"Ice Show\" subject \"\" text \"\" uri https://blog.example/ice",
                "share: title \"\" subject \"\" text \"1 Week To Go!\" uri "
            }, Events("share"));
        }

        [Fact]
        public async Task TheBaseUrlIsTheAssetFolderAndTheNetHandlerReachesAServer()
        {
            using var server = new LocalServer();
            server.Files["/hello"] = System.Text.Encoding.UTF8.GetBytes("hello");

            // Resolving index.html against the base gives the asset path only if the base ends in
            // a slash; without one, its last segment would be replaced.
            Assert.Equal("file:///android_asset/index.html", new Uri(new Uri(DependencyService.Get<IBaseUrl>().Get()), "index.html").AbsoluteUri);
            // An HttpClient built on the handler the service returns must reach the loopback
            // server.
            using var client = new HttpClient(DependencyService.Get<IMyOwnNetService>().GetHttpClientHandler());
            Assert.Equal("hello", await client.GetStringAsync(server.Url + "hello"));
        }
    }

    /// <summary>The video ads, with the classes the trivia head registers and the plain ones.</summary>
    public class VideoAdTests : PhoneTest
    {
        public VideoAdTests()
        {
            Phone.Launch();
        }

        /// <summary>
        /// Counts failure reports in the analytics log, apart from the per-attempt lines in the ads
        /// log.
        /// </summary>
        static int FailedEvents() => Events("analytics").Count(e => e.StartsWith("analytics: Ad Failed To Load"));

        [Fact]
        public void InTestModeAnInterstitialLoadsAndItsShowReturnsTrue()
        {
            // Test mode makes the load succeed, so IsLoaded turns true and the show resolves to
            // true.
            AppSettings.AdTestMode = true;
            var ad = DependencyService.Get<IInterstitialAd>();
            // The resolved type shows that the trivia head's renderer is the one registered for
            // the interface.
            Assert.IsType<InterstitialAdRendererInAppTrivia>(ad);

            Phone.Run(() => ad.InitializeInterstitialAd(AdRewardedTypeEnum.InterstitialAdInAppTrivia));
            Assert.True(ad.IsLoaded);
            Task<bool> shown = null;
            // The show's task is captured inside Phone.Run, and its Result is read afterwards.
            Phone.Run(() => shown = ad.StartInterstitialAd());

            Assert.True(shown.Result);
        }

        [Fact]
        public void LiveInterstitialsTryHighMediumAndAllThenReportOnce()
        {
            var trivia = DependencyService.Get<IInterstitialAd>();
            // The plain renderer is built directly, because the interface resolves to the trivia
            // renderer.
            var plain = new InterstitialAdRenderer();
            Phone.Run(() => trivia.InitializeInterstitialAd(AdRewardedTypeEnum.InterstitialAdInAppTrivia));
            Phone.Run(() => plain.InitializeInterstitialAd(AdRewardedTypeEnum.InterstitialAd));

            // The third word of each ads event is cut by five characters in front and eleven
            // behind, so an id such as YOUR_TRIVIA_INTERSTITIAL_HIGH_AD_UNIT_ID gives
            // TRIVIA_INTERSTITIAL_HIGH; each renderer tries high, medium, then all.
            Assert.Equal(new[] { "TRIVIA_INTERSTITIAL_HIGH", "TRIVIA_INTERSTITIAL_MEDIUM", "TRIVIA_INTERSTITIAL_ALL", "INTERSTITIAL_HIGH", "INTERSTITIAL_MEDIUM", "INTERSTITIAL_ALL" },
                         Events("ads").Where(e => e.Contains("INTERSTITIAL")).Select(e => e.Split(' ')[2][5..^11]));
            // Each renderer reports a single failure after its three tries, two in all.
            Assert.Equal(2, FailedEvents());
            // With nothing loaded, a show is false at once.
            Assert.False(trivia.StartInterstitialAd().Result);
            Assert.False(plain.StartInterstitialAd().Result);
        }

        [Fact]
        public void InTestModeARewardedVideoRewards()
        {
            AppSettings.AdTestMode = true;
            var ad = DependencyService.Get<IRewardedAd>();
            Assert.IsType<RewardedAdRendererInAppTrivia>(ad);

            Phone.Run(() => ad.InitializeRewardVideo(AdRewardedTypeEnum.StandardInAppTrivia));
            Task<bool> rewarded = null;
            Phone.Run(() => rewarded = ad.StartRewardedVideoAd());

            Assert.True(rewarded.Result);
            Assert.True(ad.IsLoaded);
        }

        [Fact]
        public void LiveRewardedVideosRetryInTheTriviaHeadAndReportAtOnceInThePlainOne()
        {
            var trivia = DependencyService.Get<IRewardedAd>();
            var plain = new RewardedAdRenderer();
            Phone.Run(() => trivia.InitializeRewardVideo(AdRewardedTypeEnum.FreeCoinsInAppTrivia));
            // The trivia renderer tries the free-coins unit three times before one failure report.
            Assert.Equal(3, Events("ads").Count(e => e.Contains("YOUR_TRIVIA_FREE_COINS_REWARDED_AD_UNIT_ID failed")));
            Assert.Equal(1, FailedEvents());

            Phone.Run(() => plain.InitializeRewardVideo(AdRewardedTypeEnum.Standard));
            // The plain renderer tries its unit once and reports at once, which brings the failure
            // count to two.
            Assert.Single(Events("ads"), e => e.Contains("YOUR_STANDARD_REWARDED_AD_UNIT_ID failed"));
            Assert.Equal(2, FailedEvents());
            // With nothing loaded, a show is false at once.
            Assert.False(trivia.StartRewardedVideoAd().Result);
            Assert.False(plain.StartRewardedVideoAd().Result);
        }
    }
}
