// Stand-in for Xamarin.Forms.Platform.Android (its activity base, renderer bases and platform),
// Xamarin.Forms.Maps.Android's MapRenderer and Android.Gms.Maps: renderers are made for the elements
// on the screen, their native views attached and detached as Android does, with nothing drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.OS;
using AndroidStandIn;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : Context
    {
        public bool IsFinishing { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }

        /// <summary>With nothing to go back to, the activity ends.</summary>
        public virtual void OnBackPressed() => Finish();

        public void Finish()
        {
            // Only the flag is set. No OnPause, OnStop or OnDestroy follows, and nothing leaves
            // the screen, unlike Android, which tears the activity down after Finish.
            IsFinishing = true;
        }

        internal void PerformCreate(Bundle bundle) => OnCreate(bundle);
        internal void PerformStart() => OnStart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
    }

    /// <summary>Drives an activity through its life as the system does.</summary>
    public class Instrumentation
    {
        public void CallActivityOnCreate(Activity activity, Bundle icicle) => activity.PerformCreate(icicle);
        public void CallActivityOnStart(Activity activity) => activity.PerformStart();
        public void CallActivityOnResume(Activity activity) => activity.PerformResume();
        public void CallActivityOnPause(Activity activity) => activity.PerformPause();
        public void CallActivityOnStop(Activity activity) => activity.PerformStop();
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        Application application;
        bool started, paused;

        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
            {
                started = true;
                application?.SendStart();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (paused)
            {
                paused = false;
                application?.SendResume();
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }

        /// <summary>The top modal page, else the main page, handles back; unhandled, the activity ends.</summary>
        public override void OnBackPressed()
        {
            var main = application?.MainPage;
            if (main != null)
            {
                var modals = main.Navigation.ModalStack;
                if (modals.Count > 0)
                {
                    var top = modals[modals.Count - 1];
                    if (!top.SendBackButtonPressed())
                        main.Navigation.PopModalAsync();
                    return;
                }
                if (main.SendBackButtonPressed())
                    return;
            }
            base.OnBackPressed();
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement NewElement { get; private set; }
        public TElement OldElement { get; private set; }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        void SetElement(VisualElement element);
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        global::Android.Views.View IVisualElementRenderer.View => this;

        public void SetElement(TElement element)
        {
            var old = Element;
            Element = element;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            foreach (var child in children)
            {
                child.Measure(MeasureSpec.MakeMeasureSpec(r - l, global::Android.Views.MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(b - t, global::Android.Views.MeasureSpecMode.Exactly));
                child.Layout(0, 0, r - l, b - t);
            }
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }

        protected ViewRenderer() : base(Forms.Context) { }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(Context context) : base(context) { }

        public EntryRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // The Entry's text is copied once, when the native view is made, and later changes on
            // either side are not synced. Xamarin.Forms' EntryRenderer keeps Text and the EditText
            // in step both ways.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Widget.EditText(Context) { Text = e.NewElement.Text });
        }
    }

    public class EditorRenderer : ViewRenderer<Editor, global::Android.Widget.EditText>
    {
        public EditorRenderer(Context context) : base(context) { }

        public EditorRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            // As with Entry, Text is copied only at creation and is not kept in sync afterwards.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Widget.EditText(Context) { Text = e.NewElement.Text });
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(Context context) : base(context) { }

        public ButtonRenderer() { }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            // This renderer hooks no click up to the Button's Clicked or Command and copies no
            // later text changes, unlike Xamarin.Forms' ButtonRenderer.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new global::Android.Widget.Button(Context) { Text = e.NewElement.Text });
        }
    }

    /// <summary>The renderers of what is on the screen.</summary>
    public static class Platform
    {
        static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        static readonly List<VisualElement> attached = new List<VisualElement>();
        static readonly List<Page> appeared = new List<Page>();
        static readonly PropertyInfo platformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return element != null && renderers.TryGetValue(element, out var renderer) ? renderer : null;
        }

        /// <summary>
        /// Shows these pages (the current page, then what lies over it): makes and attaches the
        /// renderers of the elements now visible and detaches those no longer visible.
        /// Returns whether anything changed.
        /// </summary>
        public static bool Show(IEnumerable<Page> pages)
        {
            var visible = new List<VisualElement>();
            foreach (var page in pages)
                Collect(page, visible);
            var changed = false;
            foreach (var gone in attached.Except(visible).ToList())
            {
                attached.Remove(gone);
                var renderer = GetRenderer(gone);
                renderers.Remove(gone);
                renderer.View.Detach();
                renderer.Dispose();
                changed = true;
            }
            foreach (var element in visible)
            {
                if (attached.Contains(element))
                    continue;
                var renderer = CreateRenderer(element);
                if (renderer == null)
                    continue;
                renderers.AddOrUpdate(element, renderer);
                attached.Add(element);
                renderer.SetElement(element);
                var size = Device.Info.PixelScreenSize;
                // Sizes come from the fixed screen size, not from Xamarin layout. Pages take the
                // whole screen, and every other view is 400 pixels high.
                renderer.View.Attach((int)size.Width, element is Page ? (int)size.Height : 400);
                changed = true;
            }
            // As Android's page renderers: a page appears once it is shown and disappears once it is not.
            var shown = visible.OfType<Page>().ToList();
            foreach (var page in appeared.Except(shown).ToList())
            {
                appeared.Remove(page);
                ((IPageController)page).SendDisappearing();
                platformEnabled.SetValue(page, false);
                changed = true;
            }
            foreach (var page in shown.Except(appeared).ToList())
            {
                appeared.Add(page);
                // Shown on the platform: what the page held back for it (its alerts) now goes out.
                platformEnabled.SetValue(page, true);
                ((IPageController)page).SendAppearing();
                changed = true;
            }
            return changed;
        }

        static IVisualElementRenderer CreateRenderer(VisualElement element)
        {
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type))
                return null;
            var withContext = type.GetConstructor(new[] { typeof(Context) });
            return (IVisualElementRenderer)(withContext != null ? withContext.Invoke(new object[] { Forms.Context }) : Activator.CreateInstance(type));
        }

        static void Collect(Element element, List<VisualElement> visible)
        {
            if (element is VisualElement v)
            {
                if (!v.IsVisible)
                    return;
                visible.Add(v);
            }
            foreach (var child in VisibleChildren(element))
                Collect(child, visible);
        }

        /// <summary>What a phone shows of an element: the current page of a navigation or tabbed page, both panes of a master-detail page, a content's content, a layout's children.</summary>
        public static IEnumerable<Element> VisibleChildren(Element element)
        {
            switch (element)
            {
                case NavigationPage navigation:
                    return One(navigation.CurrentPage);
                case MasterDetailPage masterDetail:
                    // Both panes count as visible whenever they exist, while on a phone
                    // Xamarin.Forms shows the master or flyout pane only while IsPresented is
                    // true.
                    return new Element[] { masterDetail.Master, masterDetail.Detail }.Where(e => e != null);
                case FlyoutPage flyout:
                    return new Element[] { flyout.Flyout, flyout.Detail }.Where(e => e != null);
                case TabbedPage tabbed:
                    return One(tabbed.CurrentPage);
                case CarouselPage carousel:
                    return One(carousel.CurrentPage);
                case ContentPage content:
                    return One(content.Content);
                case ScrollView scroll:
                    return One(scroll.Content);
                case ContentView contentView:
                    return One(contentView.Content);
                case Layout layout:
                    return ((ILayoutController)layout).Children.OfType<Element>();
                default:
                    return Enumerable.Empty<Element>();
            }
        }

        static IEnumerable<Element> One(Element element) => element == null ? Enumerable.Empty<Element>() : new[] { element };
    }
}

namespace Android.Gms.Maps
{
    /// <summary>
    /// Empty here: this GoogleMap has no camera, markers or any other members of Google's class.
    /// </summary>
    public sealed class GoogleMap : Java.Lang.Object
    {
    }

    public interface IOnMapReadyCallback : global::Android.Runtime.IJavaObject
    {
        void OnMapReady(GoogleMap googleMap);
    }

    public class MapView : global::Android.Views.View
    {
        public MapView(Context context) : base(context) { }

        /// <summary>The map is ready on the main thread once its view is up.</summary>
        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            // The callback comes on a later main-thread turn with a fresh empty map. It needs
            // neither Google Play services nor the MapView lifecycle calls that the real view
            // requires.
            MainThread.Post(() => callback.OnMapReady(new GoogleMap()));
        }
    }
}

namespace Xamarin.Forms.Maps.Android
{
    using global::Android.Gms.Maps;

    public class MapRenderer : ViewRenderer<Map, MapView>, IOnMapReadyCallback
    {
        public MapRenderer(Context context) : base(context) { }

        public MapRenderer() { }

        protected GoogleMap NativeMap { get; private set; }

        protected override void OnElementChanged(ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                if (Control == null)
                    SetNativeControl(new MapView(Context));
                // Only the native map is fetched, and the Map's pins and region moves are never
                // applied. The Xamarin.Forms.Maps renderer adds markers for Map.Pins and moves the
                // camera.
                Control.GetMapAsync(this);
            }
        }

        void IOnMapReadyCallback.OnMapReady(GoogleMap map)
        {
            NativeMap = map;
        }
    }
}
