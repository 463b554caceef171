// Stand-in for Mono.Android's Android.Views: a view tree that measures, lays out and draws with no
// pixels, and the surface of a SurfaceView, created when its view is attached to the screen.
using System;
using System.Collections.Generic;
using Android.Content;

namespace Android.Views
{
    /// <summary>
    /// Attach measures and lays out the tree at the screen size, creates every SurfaceView's
    /// surface, lays out again only if a view requested it, reports surface sizes and draws; Detach
    /// destroys only surfaces that were created.
    /// </summary>
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }

    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

    public class View : Java.Lang.Object
    {
        internal readonly List<View> children = new List<View>();
        bool layoutRequested = true;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public Android.Graphics.Color BackgroundColor { get; private set; }
        internal bool IsAttached { get; private set; }

        /// <summary>
        /// Always 0 here, where Android takes the larger of the view's minimum size and its
        /// background's minimum size.
        /// </summary>
        protected int SuggestedMinimumWidth => 0;
        protected int SuggestedMinimumHeight => 0;

        public static class MeasureSpec
        {
            const int ModeMask = unchecked((int)0xC0000000);

            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);
        }

        public static int ResolveSize(int size, int measureSpec)
        {
            var specSize = MeasureSpec.GetSize(measureSpec);
            switch (MeasureSpec.GetMode(measureSpec))
            {
                case MeasureSpecMode.AtMost: return Math.Min(size, specSize);
                case MeasureSpecMode.Exactly: return specSize;
                default: return size;
            }
        }

        /// <summary>
        /// Only marks this view; Android also passes the request up to the parent and schedules a
        /// layout pass.
        /// </summary>
        public void RequestLayout()
        {
            layoutRequested = true;
        }

        /// <summary>
        /// Calls OnMeasure directly; unlike Android, nothing is cached and nothing checks that
        /// OnMeasure set a size.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec)
        {
            OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(ResolveSize(SuggestedMinimumWidth, widthMeasureSpec), ResolveSize(SuggestedMinimumHeight, heightMeasureSpec));
        }

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public void Layout(int l, int t, int r, int b)
        {
            layoutRequested = false;
            // changed is always true here, where Android passes whether the bounds changed.
            OnLayout(true, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        public void Draw(Android.Graphics.Canvas canvas)
        {
            OnDraw(canvas);
            foreach (var child in children)
                child.Draw(canvas);
        }

        protected virtual void OnDraw(Android.Graphics.Canvas canvas)
        {
        }

        public void SetBackgroundColor(Android.Graphics.Color color)
        {
            BackgroundColor = color;
        }

        /// <summary>
        /// Puts the view on the screen as Android does on the first frame: measure and layout, then
        /// the surfaces are created, a layout they requested is done, and they report their size.
        /// </summary>
        internal void Attach(int width, int height)
        {
            LayoutAll(width, height);
            ForEach(v => v.IsAttached = true);
            ForEach(v => (v as SurfaceView)?.Created());
            if (AnyLayoutRequested())
                LayoutAll(width, height);
            ForEach(v => (v as SurfaceView)?.Changed());
            Draw(new Android.Graphics.Canvas());
        }

        internal void Detach()
        {
            ForEach(v => (v as SurfaceView)?.Destroyed());
            ForEach(v => v.IsAttached = false);
        }

        void LayoutAll(int width, int height)
        {
            Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
            Layout(0, 0, width, height);
        }

        bool AnyLayoutRequested()
        {
            var any = false;
            ForEach(v => any |= v.layoutRequested);
            return any;
        }

        void ForEach(Action<View> action)
        {
            action(this);
            foreach (var child in children.ToArray())
                child.ForEach(action);
        }
    }

    public abstract class ViewGroup : View
    {
        protected ViewGroup(Context context) : base(context) { }

        /// <summary>
        /// Unlike Android, adding a child neither requests a layout nor sets its parent.
        /// </summary>
        public void AddView(View child)
        {
            children.Add(child);
        }

        protected abstract override void OnLayout(bool changed, int l, int t, int r, int b);
    }

    public interface ISurfaceHolder : Android.Runtime.IJavaObject
    {
        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback : Android.Runtime.IJavaObject
    {
        void SurfaceCreated(ISurfaceHolder holder);
        void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height);
        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    public class SurfaceView : View
    {
        readonly SurfaceHolder holder = new SurfaceHolder();
        int width, height;
        bool created;

        public SurfaceView(Context context) : base(context) { }

        public ISurfaceHolder Holder => holder;

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            width = right - left;
            height = bottom - top;
        }

        internal void Created()
        {
            created = true;
            foreach (var callback in holder.Callbacks)
                callback.SurfaceCreated(holder);
        }

        internal void Changed()
        {
            foreach (var callback in holder.Callbacks)
                callback.SurfaceChanged(holder, Android.Graphics.Format.Rgb565, width, height);
        }

        internal void Destroyed()
        {
            if (!created)
                return;
            created = false;
            foreach (var callback in holder.Callbacks)
                callback.SurfaceDestroyed(holder);
        }

        class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
        {
            internal readonly List<ISurfaceHolderCallback> Callbacks = new List<ISurfaceHolderCallback>();

            public void AddCallback(ISurfaceHolderCallback callback) => Callbacks.Add(callback);
        }
    }

    public class Display : Java.Lang.Object
    {
        public SurfaceOrientation Rotation { get; internal set; }
    }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    internal class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>Told of the device's rotation in degrees while enabled.</summary>
    public abstract class OrientationEventListener : Java.Lang.Object
    {
        static readonly List<OrientationEventListener> enabled = new List<OrientationEventListener>();

        protected OrientationEventListener(Context context) { }

        public abstract void OnOrientationChanged(int orientation);

        public void Enable() { lock (enabled) if (!enabled.Contains(this)) enabled.Add(this); }

        public void Disable() { lock (enabled) enabled.Remove(this); }

        internal static void Notify(int degrees)
        {
            OrientationEventListener[] listeners;
            lock (enabled)
                listeners = enabled.ToArray();
            foreach (var listener in listeners)
                AndroidStandIn.MainThread.Post(() => listener.OnOrientationChanged(degrees));
        }
    }
}
