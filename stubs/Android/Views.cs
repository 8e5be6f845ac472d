// Stand-in for Mono.Android's views, widgets and graphics (Android.Views, Android.Widget,
// Android.Graphics) and the Android Support widgets (Android.Support.V7.Widget): a view tree that
// the layout inflater builds from Resources/layout, clicks and touches that stubs/Launcher raises,
// and a canvas that prints each bitmap it draws. Not the Android platform: only what the app calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    public enum MotionEventActions { Down = 0, Up = 1 }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 1024 }

    [Flags]
    public enum GravityFlags { Bottom = 80 }

    public class MotionEvent
    {
        private readonly float y;

        internal MotionEvent(MotionEventActions action, float y) { Action = action; this.y = y; }

        public MotionEventActions Action { get; }

        public float GetY() => y;
    }

    public class Window
    {
        public View DecorView { get; internal set; }

        /// <summary>
        /// Ignored here; Android applies flags such as full screen to the window.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) { }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }

        public Context Context { get; }
        public int Id { get; set; }
        public ViewStates Visibility { get; set; }
        public float Alpha { get; set; } = 1;
        public float Rotation { get; set; }
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public bool Clickable { get; set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Right { get; private set; }
        public int Bottom { get; private set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(MotionEvent e) { Event = e; }

            public MotionEvent Event { get; }
        }

        public void SetBackgroundColor(Color color) { }

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        internal void PerformTouch(float y) => Touch?.Invoke(this, new TouchEventArgs(new MotionEvent(MotionEventActions.Down, y)));

        public void Layout(int l, int t, int r, int b)
        {
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            OnLayout(true, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        protected virtual void OnDraw(Canvas canvas) { }

        // A view is drawn on a canvas of the screen's size.
        public void Invalidate() => OnDraw(new Canvas(Context.Resources.DisplayMetrics.WidthPixels, Context.Resources.DisplayMetrics.HeightPixels));

        public void PostInvalidate() => Looper.MainLooper.Post(_ => Invalidate(), null);

        internal virtual View FindViewById(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        private readonly List<View> children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ChildCount => children.Count;

        public View GetChildAt(int index) => children[index];

        public void AddView(View child) => children.Add(child);

        /// <summary>
        /// Every child fills the group here; Android's layouts place each child by its layout
        /// parameters, and a LinearLayout stacks them.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            foreach (var child in children)
                child.Layout(0, 0, r - l, b - t);
        }

        internal override View FindViewById(int id) => base.FindViewById(id) ?? children.Select(c => c.FindViewById(id)).FirstOrDefault(v => v != null);

        public class LayoutParams
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }

            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public interface ISurfaceHolder
    {
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceCreated(ISurfaceHolder holder);
    }

    public class SurfaceView : View, ISurfaceHolder
    {
        public SurfaceView(Context context) : base(context) { }

        public ISurfaceHolder Holder => this;

        // The surface exists once the main thread has shown the view.
        public void AddCallback(ISurfaceHolderCallback callback) => Looper.MainLooper.Post(_ => callback.SurfaceCreated(this), null);
    }

    internal static class LayoutInflater
    {
        public static View Inflate(Context context, string path) => Create(context, XDocument.Load(path).Root);

        private static View Create(Context context, XElement element)
        {
            string name = element.Name.LocalName;
            // As AppCompat inflates them.
            Type type = name == "TextView" ? typeof(Android.Support.V7.Widget.AppCompatTextView)
                : name == "Button" ? typeof(Android.Support.V7.Widget.AppCompatButton)
                : name.Contains('.') ? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).First(t => t != null)
                : typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
            var view = (View)type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) }).Invoke(new object[] { context, null });
            foreach (var a in element.Attributes())
            {
                string value = a.Value, reference = value.Substring(value.IndexOf('/') + 1);
                switch (a.Name.LocalName)
                {
                    case "id": view.Id = Resources.Find("id", reference); break;
                    case "visibility": view.Visibility = Enum.Parse<ViewStates>(value, true); break;
                    // The value is set as written; Android resolves a @string/ reference to the
                    // string it names.
                    case "text": ((TextView)view).Text = value; break;
                    case "src": ((ImageView)view).SetImageResource(Resources.Find("drawable", reference)); break;
                    case "alpha": view.Alpha = float.Parse(value, CultureInfo.InvariantCulture); break;
                    case "max": ((ProgressBar)view).Max = int.Parse(value); break;
                    case "progress": ((ProgressBar)view).Progress = int.Parse(value); break;
                }
            }
            foreach (var child in element.Elements())
                ((ViewGroup)view).AddView(Create(context, child));
            return view;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public string Text { get; set; } = "";
    }

    public class Button : TextView
    {
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        internal int ImageResource { get; private set; }

        public void SetImageResource(int resId) => ImageResource = resId;
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ProgressBar : View
    {
        private int progress;

        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public int Max { get; set; } = 100;

        public int Progress
        {
            get => progress;
            set => progress = Math.Clamp(value, 0, Max);
        }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public SeekBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        public class ProgressChangedEventArgs : EventArgs
        {
            public int Progress { get; set; }
            public bool FromUser { get; set; }
        }

        // The user drags the thumb to a place.
        internal void Seek(int progress)
        {
            Progress = progress;
            ProgressChanged?.Invoke(this, new ProgressChangedEventArgs { Progress = Progress, FromUser = true });
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Android.Support.V7.Widget
{
    public class AppCompatTextView : TextView
    {
        public AppCompatTextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class AppCompatButton : Button
    {
        public AppCompatButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        private Color(int argb) { this.argb = argb; }

        public static Color Transparent => new Color(0);

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(alpha << 24 | red << 16 | green << 8 | blue);
    }

    public class PointF
    {
        public PointF(float x, float y) { X = x; Y = y; }

        public float X { get; set; }
        public float Y { get; set; }
    }

    public class Rect
    {
        /// <summary>
        /// The coordinates are dropped here, unlike Android's Rect, which keeps them.
        /// </summary>
        public Rect(int left, int top, int right, int bottom) { }
    }

    public class RectF
    {
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
    }

    public class Paint { }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(string name, int width, int height) { Name = name; Width = width; Height = height; }

        internal string Name { get; }
        public int Width { get; }
        public int Height { get; }
    }

    public static class BitmapFactory
    {
        // The size is read from the PNG's header.
        public static Bitmap DecodeResource(Resources res, int id)
        {
            var png = File.ReadAllBytes(Resources.PathOf(id, ".png"));
            // Android scales a drawable's bitmap to the screen density; this stub keeps the file's
            // pixel size.
            return new Bitmap(Resources.NameOf(id), png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19], png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
        }
    }

    public class Canvas
    {
        internal Canvas(int width, int height) { Width = width; Height = height; }

        public int Width { get; }
        public int Height { get; }

        public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint)
        {
            // Prints instead of drawing, and ignores src and paint.
            Console.WriteLine(FormattableString.Invariant($"draw {bitmap.Name} {(int)Math.Round(dst.Left)},{(int)Math.Round(dst.Top)},{(int)Math.Round(dst.Right)},{(int)Math.Round(dst.Bottom)}"));
        }
    }
}
