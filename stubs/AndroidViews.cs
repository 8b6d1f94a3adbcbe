// Stand-in: Android.Views, Android.Widget, Android.Appwidget and Android.Util of Xamarin.Android. Layouts are
// inflated from the layout XML under Resources/; RemoteViews are applied onto the inflated layout of a placed
// widget; toasts are kept as records.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Stubs;

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags { Center = 17, FillHorizontal = 7 }

    public enum TextAlignment { Center = 4 }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public Context Context { get; }
        public int Id { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public View Parent { get; private set; }
        public List<View> Children { get; } = new List<View>();
        public ViewStates Visibility { get; set; }
        public TextAlignment TextAlignment { get; set; }
        public Color? Background { get; private set; }
        /// <summary>What a tap on the view sends (set by RemoteViews).</summary>
        public PendingIntent ClickIntent { get; set; }

        public View RootView => Parent == null ? this : Parent.RootView;

        public void AddView(View child)
        {
            child.Parent = this;
            Children.Add(child);
        }

        public IEnumerable<View> Descendants() => new[] { this }.Concat(Children.SelectMany(c => c.Descendants()));

        public T FindViewById<T>(int id) where T : View => Descendants().OfType<T>().FirstOrDefault(v => v.Id == id);

        public void SetBackgroundColor(Color color) => Background = color;

        /// <summary>Paints the background colour of the view and its visible children.</summary>
        public void Draw(Canvas canvas)
        {
            // Each background is painted over the whole canvas in tree order, and a visible child
            // of a hidden parent still paints; Android paints each view within its own bounds.
            foreach (var view in Descendants().Where(v => v.Visibility == ViewStates.Visible && v.Background != null))
                canvas.DrawColor(view.Background.Value);
        }

        /// <summary>One line for the phone: the view's id name and what it shows.</summary>
        public virtual string Describe()
        {
            var name = Id == 0 ? GetType().Name : Android.Content.Res.Resources.Find(Id)?.Name ?? Id.ToString();
            return name + (Visibility == ViewStates.Gone ? " (gone)" : "") + (Background != null ? " background " + Background : "")
                   + (ClickIntent != null ? " tap -> " + ClickIntent : "");
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context context;
        public LayoutInflater(Context context) { this.context = context; }

        /// <summary>Builds the view tree of a layout file: TextView, ImageView, any other element a group.</summary>
        public View Inflate(int resource, ViewGroup root)
        {
            var name = Android.Content.Res.Resources.Find(resource)?.Name
                       ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + resource.ToString("x"));
            // Unlike Android, which with a root given returns the root, this returns the inflated
            // view.
            var view = Build(XDocument.Load(System.IO.Path.Combine(PhoneState.ResourcesDirectory, "layout", name + ".xml")).Root);
            root?.AddView(view);
            return view;
        }

        /// <summary>
        /// Only the element name and the id attribute are read; Android also applies attributes
        /// such as text, visibility and background.
        /// </summary>
        View Build(XElement element)
        {
            View view = element.Name.LocalName switch
            {
                "TextView" => new TextView(context),
                "ImageView" => new ImageView(context),
                _ => new ViewGroup(context)
            };
            var id = (string)element.Attributes().FirstOrDefault(a => a.Name.LocalName == "id");
            if (id != null) view.Id = context.Resources.GetIdentifier(id.Substring(id.IndexOf('/') + 1), "id", context.PackageName);
            foreach (var child in element.Elements()) view.AddView(Build(child));
            return view;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum ToastLength { Short = 0, Long = 1 }

    public class TextView : View
    {
        public enum BufferType { Normal = 0 }

        public TextView(Context context) : base(context) { }

        public string Text { get; set; }
        public GravityFlags Gravity { get; set; }
        public Color? TextColor { get; private set; }

        public void SetText(string text, BufferType type) => Text = text;
        /// <summary>
        /// Size and typeface are dropped here; Android applies them to the text.
        /// </summary>
        public void SetTextSize(Android.Util.ComplexUnitType unit, float size) { }
        public void SetTypeface(Typeface typeface, TypefaceStyle style) { }
        public void SetTextColor(Color color) => TextColor = color;

        public override string Describe() => base.Describe() + " text \"" + Text + "\"" + (TextColor != null ? " in " + TextColor : "");
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }

        public int ImageResource { get; private set; }
        public Bitmap ImageBitmap { get; private set; }

        public void SetImageResource(int resource) { ImageResource = resource; ImageBitmap = null; }
        public void SetImageBitmap(Bitmap bitmap) { ImageBitmap = bitmap; ImageResource = 0; }

        public override string Describe() => base.Describe() + " image " +
            (ImageBitmap != null ? "bitmap " + ImageBitmap.Width + "x" + ImageBitmap.Height
                                 : Android.Content.Res.Resources.Find(ImageResource)?.Name ?? "(none)");
    }

    public class Toast : Java.Lang.Object
    {
        string text;

        public Toast(Context context) { }

        public ToastLength Duration { get; set; }
        public View View { get; set; }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(context) { text = text, Duration = duration };

        /// <summary>
        /// Ignored here; Android moves the toast.
        /// </summary>
        public void SetGravity(GravityFlags gravity, int xOffset, int yOffset) { }

        public void Show()
        {
            var textView = View?.Descendants().OfType<TextView>().FirstOrDefault();
            PhoneState.Record("toast", textView == null ? text : "\"" + textView.Text + "\" on " + textView.Background);
        }
    }

    public class RemoteViews : Java.Lang.Object
    {
        public class ActionException : Java.Lang.Throwable
        {
            public ActionException(string message) : base(message) { }
        }

        readonly List<(int ViewId, Action<View> Apply)> actions = new List<(int, Action<View>)>();

        public RemoteViews(string packageName, int layoutId) { LayoutId = layoutId; }

        public int LayoutId { get; }

        public void SetOnClickPendingIntent(int viewId, PendingIntent intent) => actions.Add((viewId, v => v.ClickIntent = intent));
        public void SetTextViewText(int viewId, string text) => actions.Add((viewId, v => ((TextView)v).Text = text));
        public void SetViewVisibility(int viewId, ViewStates visibility) => actions.Add((viewId, v => v.Visibility = visibility));
        public void SetImageViewBitmap(int viewId, Bitmap bitmap) => actions.Add((viewId, v => ((ImageView)v).SetImageBitmap(bitmap)));

        /// <summary>Calls a view method by its Java name, as the launcher does.</summary>
        public void SetInt(int viewId, string methodName, int value) => actions.Add((viewId, v =>
        {
            switch (methodName)
            {
                case "setBackgroundColor": v.SetBackgroundColor(new Color(value)); break;
                case "setImageResource": ((ImageView)v).SetImageResource(value); break;
                default: throw new ActionException("view can't call " + methodName);
            }
        }));

        /// <summary>Applies every recorded call onto an inflated layout; a view id not in it fails.</summary>
        public void Apply(View root)
        {
            foreach (var (viewId, apply) in actions)
                apply(root.FindViewById<View>(viewId) ?? throw new ActionException("view id 0x" + viewId.ToString("x") + " is not in the layout"));
        }
    }
}

namespace Android.Appwidget
{
    using Android.Views;

    public class AppWidgetManager : Java.Lang.Object
    {
        public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
        public const string ExtraAppwidgetIds = "appWidgetIds";

        public class Widget
        {
            public int Id { get; set; }
            public string Provider { get; set; }
            public View Drawn { get; set; }
        }

        int nextId = 1;
        public List<Widget> Widgets { get; } = new List<Widget>();

        public static AppWidgetManager GetInstance(Context context) => PhoneState.AppWidgetManager;

        public int[] GetAppWidgetIds(ComponentName provider) => Widgets.Where(w => w.Provider == provider.ClassName).Select(w => w.Id).ToArray();

        /// <summary>Draws the widget: its layout inflated, then the views' calls applied.</summary>
        public void UpdateAppWidget(int appWidgetId, RemoteViews views)
        {
            var widget = Widgets.First(w => w.Id == appWidgetId);
            var root = new LayoutInflater(Application.Context).Inflate(views.LayoutId, null);
            views.Apply(root);
            widget.Drawn = root;
            PhoneState.Record("widget", "drew widget-" + appWidgetId);
        }

        /// <summary>
        /// Always true here; on Android it depends on the launcher.
        /// </summary>
        public bool IsRequestPinAppWidgetSupported => true;

        /// <summary>The user accepts: the widget is placed, its provider updated, then the callback sent.</summary>
        public bool RequestPinAppWidget(ComponentName provider, Android.OS.Bundle extras, PendingIntent successCallback)
        {
            if (!PhoneState.Components.TryGetValue(provider.ClassName, out var type)) return false;
            var widget = new Widget { Id = nextId++, Provider = provider.ClassName };
            Widgets.Add(widget);
            PhoneState.Record("widget", "placed widget-" + widget.Id + " " + type.Name);
            var update = new Intent(Application.Context, type).SetAction(ActionAppwidgetUpdate);
            update.Extras.Values[ExtraAppwidgetIds] = new[] { widget.Id };
            Application.Context.SendBroadcast(update);
            successCallback?.Send();
            return true;
        }
    }

    public class AppWidgetProvider : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action == AppWidgetManager.ActionAppwidgetUpdate
                && intent.Extras.Values.TryGetValue(AppWidgetManager.ExtraAppwidgetIds, out var ids) && ids is int[] widgetIds)
            {
                OnUpdate(context, AppWidgetManager.GetInstance(context), widgetIds);
            }
        }

        public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds) { }
    }
}
