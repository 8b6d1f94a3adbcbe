// Stand-in: Xamarin.Forms.Platform.Android, which exists only for Android. Forms.Init gives the real
// Xamarin.Forms core its platform services (main-thread calls and timers go to the phone's main thread) and
// registers the ExportRenderers; LoadApplication creates the registered renderer for each element of the
// main page.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Stubs;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static global::Android.Content.Context Context { get; private set; }
        public static bool IsInitialized { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            if (IsInitialized) return;
            Device.PlatformServices = new PlatformServices();
            Xamarin.Forms.DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }

        internal static void Reset()
        {
            Context = null;
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PlatformServices : IPlatformServices
        {
            /// <summary>
            /// Always false, so callers never hand work to the main thread; the Android service of
            /// Xamarin.Forms compares the current looper with the main looper.
            /// </summary>
            public bool IsInvokeRequired => false;
            public OSAppTheme RequestedTheme => OSAppTheme.Light;
            public string RuntimePlatform => Device.Android;
            public void BeginInvokeOnMainThread(Action action) => Stubs.PhoneState.Post(action);
            public void StartTimer(TimeSpan interval, Func<bool> callback) => Stubs.PhoneState.StartTimer(interval, callback);
            public Ticker CreateTicker() => new NoTicker();
            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
            public string GetHash(string input) => GetMD5Hash(input);
            public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));
            /// <summary>
            /// Every named size gives 14 here, whereas Xamarin.Forms on Android returns a different
            /// size for each NamedSize.
            /// </summary>
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
            public Color GetNamedColor(string name) => Color.Default;
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => new System.Net.Http.HttpClient().GetStreamAsync(uri);
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void OpenUriAction(Uri uri) => Stubs.PhoneState.Record("browser", "opened " + uri);
            public void QuitApplication() { }
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(0, 0));
        }

        /// <summary>
        /// This ticker never ticks, so Forms animations get no frames; the Android ticker of
        /// Xamarin.Forms drives them on each frame.
        /// </summary>
        class NoTicker : Ticker
        {
            protected override void EnableTimer() { }
            protected override void DisableTimer() { }
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>The renderers made for the main page's elements, in page order.</summary>
        public List<ViewRenderer> Renderers { get; } = new List<ViewRenderer>();

        protected void LoadApplication(Application application)
        {
            Application.Current = application;
            Stubs.PhoneState.Record("forms", "loaded " + application.GetType().Name + " with " + application.MainPage?.GetType().Name);
            if (application.MainPage == null) return;
            // Only View descendants whose registered renderer derives from ViewRenderer get a
            // renderer, made once; the real activity renders the whole page tree.
            foreach (var element in Descendants(application.MainPage).OfType<View>())
            {
                var rendererType = Registrar.Registered.GetHandlerType(element.GetType());
                if (rendererType == null || !typeof(ViewRenderer).IsAssignableFrom(rendererType)) continue;
                var renderer = (ViewRenderer)Activator.CreateInstance(rendererType, this);
                renderer.SetElement(element);
                Renderers.Add(renderer);
            }
        }

        static IEnumerable<Element> Descendants(Element element) =>
            new[] { element }.Concat(((IElementController)element).LogicalChildren.SelectMany(Descendants));
    }

    public class ViewRenderer : global::Android.Views.View
    {
        public ViewRenderer(global::Android.Content.Context context) : base(context) { }

        public View Element { get; private set; }
        public global::Android.Views.View Control { get; private set; }

        public void SetElement(View element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<View>(old, element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<View> e) { }

        /// <summary>
        /// This stub only stores the control; the real renderer also adds it as its child view.
        /// </summary>
        protected void SetNativeControl(global::Android.Views.View control) => Control = control;
    }
}
