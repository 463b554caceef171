// Part of the Android stand-in: the phone that the launcher and the tests drive. Start() starts the
// activity marked MainLauncher as Android does; Do(command) acts on the screen and returns it as
// text after the main thread has run; Pump() runs the main thread; Screen() prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using AndroidStandIn;
using DeviceScreen;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Device = AndroidStandIn.Device;

namespace AndroidLauncher
{
    public static class Phone
    {
        static readonly TimeSpan Settle = TimeSpan.FromMilliseconds(300);
        static readonly TimeSpan MaxStep = TimeSpan.FromSeconds(30);
        static readonly Instrumentation instrumentation = new Instrumentation();
        static int crashesShown;

        public static Activity Activity { get; private set; }

        /// <summary>True once the app has closed (back on its first page), or before Start.</summary>
        public static bool Closed => Activity == null || Activity.IsFinishing;

        /// <summary>
        /// Starts the app afresh, as Android starts it: the MainLauncher activity of the installed
        /// assemblies is created and goes through OnCreate, OnStart and OnResume on the main thread.
        /// Dialogs and popups left from an earlier start are closed first.
        /// </summary>
        public static Activity Start()
        {
            var type = FindMainLauncher();
            // A fresh Android process starts with no dialogs; here dialog and popup state is
            // static and outlives a Start, so pending dialogs are answered with null for up to 20
            // rounds and popups are popped before the new activity is made.
            for (int i = 0; i < 20 && Prompts.Pending.Count > 0; i++)
            {
                foreach (var prompt in Prompts.Pending)
                    Prompts.Answer(prompt, null);
                Pump();
            }
            Run(() =>
            {
                while (PopupNavigation.PopupStack.Count > 0)
                    PopupNavigation.PopAsync(false);
                Platform.Show(new Page[0]);
                Activity = (Activity)Activator.CreateInstance(type);
                instrumentation.CallActivityOnCreate(Activity, null);
                instrumentation.CallActivityOnStart(Activity);
                instrumentation.CallActivityOnResume(Activity);
            });
            Prompts.TakeToasts();
            Device.TakeIntents();
            return Activity;
        }

        /// <summary>
        /// Runs the main thread until nothing has been posted for a moment (or for the given
        /// seconds), making the renderers of what is then on the screen.
        /// </summary>
        public static void Pump(double seconds = 0)
        {
            var span = seconds > 0 ? TimeSpan.FromSeconds(seconds) : Settle;
            MainThread.RunUntilIdle(span, seconds > 0 ? span : MaxStep);
            for (int i = 0; i < 10; i++)
            {
                var changed = false;
                MainThread.Post(() => changed = Platform.Show(ShownPages()));
                MainThread.RunUntilIdle(Settle, MaxStep);
                if (!changed)
                    break;
            }
        }

        /// <summary>Does one command (type NAME TEXT, tap TEXT-or-NAME, back, wait SECONDS) and returns the screen.</summary>
        public static string Do(string command)
        {
            var parts = command.Trim().Split(new[] { ' ' }, 2);
            var argument = parts.Length > 1 ? parts[1].Trim() : "";
            string result = null;
            switch (parts[0])
            {
                case "tap":
                    Run(() => result = Tap(argument));
                    break;
                case "type":
                    var typed = argument.Split(new[] { ' ' }, 2);
                    Run(() => result = Type(typed[0], typed.Length > 1 ? typed[1] : ""));
                    break;
                case "back":
                    Run(() => result = Back());
                    break;
                case "wait":
                    if (double.TryParse(argument, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) && seconds > 0)
                        Pump(seconds);
                    else
                        result = "wait SECONDS";
                    break;
                default:
                    result = "unknown command (type NAME TEXT, tap TEXT-or-NAME, back, wait SECONDS, quit)";
                    break;
            }
            return (result != null ? "! " + result + "\n" : "") + Screen();
        }

        /// <summary>The current page (top modal page, else the main page) and the popups over it.</summary>
        public static List<Page> ShownPages()
        {
            var pages = new List<Page>();
            var main = Closed ? null : Application.Current?.MainPage;
            if (main == null)
                return pages;
            var modals = main.Navigation.ModalStack;
            pages.Add(modals.Count > 0 ? modals[modals.Count - 1] : main);
            pages.AddRange(PopupNavigation.PopupStack);
            return pages;
        }

        /// <summary>The screen as text: pages, popups, open dialogs, and the toasts, intents and crashes since the last call.</summary>
        public static string Screen()
        {
            var text = new StringBuilder();
            if (Closed)
                text.AppendLine("(the app is closed)");
            foreach (var item in Items())
                if (item.Line != null)
                    text.AppendLine(item.Line.TrimEnd().Replace("\r", "").Replace("\n", " / "));
            foreach (var toast in Prompts.TakeToasts())
                text.AppendLine("  toast \"" + toast + "\"");
            foreach (var intent in Device.TakeIntents())
                text.AppendLine("  intent " + intent);
            lock (MainThread.Crashes)
                for (; crashesShown < MainThread.Crashes.Count; crashesShown++)
                    text.AppendLine("  crash " + MainThread.Crashes[crashesShown].GetType().Name + ": " + MainThread.Crashes[crashesShown].Message);
            return text.AppendLine().ToString();
        }

        static void Run(Action action)
        {
            MainThread.Post(action);
            Pump();
        }

        /// <summary>
        /// Android picks the launcher from the manifest's MAIN/LAUNCHER intent filter, which
        /// Xamarin.Android writes from MainLauncher; here each DLL in the base directory not named
        /// System*, Microsoft* or xunit* and referencing Mono.Android is loaded, and the first
        /// Activity marked MainLauncher wins, so with several the file listing order decides.
        /// </summary>
        static Type FindMainLauncher()
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                Assembly assembly;
                try
                {
                    var name = AssemblyName.GetAssemblyName(file);
                    if (name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft") || name.Name.StartsWith("xunit"))
                        continue;
                    assembly = Assembly.Load(name);
                }
                catch (Exception)
                {
                    continue;
                }
                if (!assembly.GetReferencedAssemblies().Any(r => r.Name == "Mono.Android"))
                    continue;
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (var type in types)
                    if (typeof(Activity).IsAssignableFrom(type) && type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                        return type;
            }
            throw new InvalidOperationException("No activity is marked MainLauncher");
        }

        /// <summary>
        /// Unlike a real touch, which goes by screen position to the view under the finger, the
        /// target is picked by x:Name or text in the top layer and its handler called directly;
        /// views with IsVisible false are never listed, so they can't be tapped.
        /// </summary>
        static string Tap(string target)
        {
            var item = Find(target, i => i.Tap != null);
            if (item == null)
                return "nothing to tap: " + target;
            if (!item.Enabled)
                return "disabled: " + target;
            item.Tap();
            return null;
        }

        /// <summary>
        /// The whole Text is replaced in one assignment, with no focus, keyboard or per-character
        /// input as on a device; an empty text clears the field.
        /// </summary>
        static string Type(string name, string text)
        {
            var item = Find(name, i => i.Type != null);
            if (item == null)
                return "no field: " + name;
            if (!item.Enabled)
                return "disabled: " + name;
            item.Type(text);
            return null;
        }

        /// <summary>An open dialog is dismissed; otherwise the activity handles the back button.</summary>
        static string Back()
        {
            // Every open dialog is dismissed with a null answer, even one Android would keep open
            // because it is not cancelable; only with no dialog does the activity get
            // OnBackPressed.
            var prompts = Prompts.Pending;
            if (prompts.Count > 0)
            {
                Prompts.Answer(prompts[prompts.Count - 1], null);
                return null;
            }
            Activity?.OnBackPressed();
            return Closed ? "the app closed" : null;
        }

        /// <summary>
        /// Only the top layer takes a touch: an open dialog, else the top popup, else the page.
        /// Within it, a name is matched first, then a whole text, then a part of a text.
        /// </summary>
        static Item Find(string target, Func<Item, bool> can)
        {
            var items = Items();
            var top = items.Count == 0 ? 0 : items.Max(i => i.Layer);
            var layer = items.Where(i => i.Layer == top && can(i)).ToList();
            return layer.FirstOrDefault(i => string.Equals(i.Name, target, StringComparison.OrdinalIgnoreCase))
                ?? layer.FirstOrDefault(i => string.Equals(i.Text, target, StringComparison.OrdinalIgnoreCase))
                ?? layer.FirstOrDefault(i => i.Text != null && i.Text.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        class Item
        {
            public int Layer;
            public string Line;
            public string Name;
            public string Text;
            public bool Enabled = true;
            public Action Tap;
            public Action<string> Type;
        }

        static List<Item> Items()
        {
            var walk = new Walk();
            var pages = ShownPages();
            for (int i = 0; i < pages.Count; i++)
            {
                walk.Layer = i;
                walk.Names(pages[i]);
                if (i > 0)
                    walk.Add("== popup " + pages[i].GetType().Name);
                walk.Print(pages[i]);
            }
            walk.Layer = 1000;
            foreach (var prompt in Prompts.Pending)
            {
                var line = "  dialog " + prompt.Kind + ": \"" + prompt.Title + "\" \"" + prompt.Message + "\" " + string.Join(" ", prompt.Buttons.Select(b => "[" + b + "]"));
                if (prompt.InputName != null)
                    line += " input " + prompt.InputName + " = \"" + prompt.Input + "\"";
                walk.Add(line, prompt.InputName, null, null, prompt.InputName != null ? (t => prompt.Input = t) : (Action<string>)null);
                var current = prompt;
                foreach (var button in prompt.Buttons)
                    walk.Items.Add(new Item { Layer = 1000, Text = button, Tap = () => Prompts.Answer(current, button) });
            }
            return walk.Items;
        }

        class Walk
        {
            public readonly List<Item> Items = new List<Item>();
            public int Layer;
            readonly Dictionary<Element, string> names = new Dictionary<Element, string>();

            public Item Add(string line, string name = null, string text = null, Action tap = null, Action<string> type = null, bool enabled = true)
            {
                var item = new Item { Layer = Layer, Line = line, Name = name, Text = text, Tap = tap, Type = type, Enabled = enabled };
                Items.Add(item);
                return item;
            }

            /// <summary>The x:Name of the views: the fields that the XAML gives the app's pages and views.</summary>
            public void Names(Element element)
            {
                var type = element.GetType();
                if (type.Assembly != typeof(Element).Assembly)
                {
                    for (var t = type; t != null && t.Assembly != typeof(Element).Assembly; t = t.BaseType)
                        foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(element) is Element named && !names.ContainsKey(named))
                                names[named] = field.Name;
                }
                foreach (var child in Platform.VisibleChildren(element))
                    Names(child);
            }

            string NameOf(Element element)
            {
                return names.TryGetValue(element, out var name) ? name : (string.IsNullOrEmpty(element.AutomationId) ? null : element.AutomationId);
            }

            public void Print(Element element)
            {
                if (element is VisualElement visual && !visual.IsVisible)
                    return;
                var name = NameOf(element);
                var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList() ?? new List<TapGestureRecognizer>();
                // Every tap recognizer fires on one tap, even one whose NumberOfTapsRequired is 2,
                // which on Android needs a double tap.
                Action tap = taps.Count == 0 ? null : (Action)(() => taps.ForEach(t => t.SendTapped((View)element)));
                var enabled = (element as VisualElement)?.IsEnabled ?? true;
                var state = enabled ? "" : " (disabled)";
                switch (element)
                {
                    case Page page:
                        PrintPage(page);
                        return;
                    case Label label:
                        var labelText = LabelText(label);
                        if (!string.IsNullOrEmpty(labelText) || tap != null)
                            Add("  label \"" + labelText + "\"" + (tap != null ? " (tap)" : ""), name, labelText, tap);
                        return;
                    case Entry entry:
                        Add("  entry " + (name ?? "?") + " = \"" + entry.Text + "\"" + Placeholder(entry.Text, entry.Placeholder) + (entry.IsPassword ? " (password)" : "") + state,
                            name ?? entry.Placeholder, null, null, t => entry.Text = t, enabled);
                        return;
                    case Editor editor:
                        Add("  editor " + (name ?? "?") + " = \"" + editor.Text + "\"" + Placeholder(editor.Text, editor.Placeholder) + state,
                            name ?? editor.Placeholder, null, null, t => editor.Text = t, enabled);
                        return;
                    case Button button:
                        // SendClicked raises Clicked alone, without the Pressed and Released that
                        // a real touch on the Android renderer brings.
                        Add("  button \"" + button.Text + "\"" + (name != null ? " (" + name + ")" : "") + state, name, button.Text, () => ((IButtonController)button).SendClicked(), null, enabled);
                        return;
                    case ImageButton imageButton:
                        Add("  button " + (name ?? "?") + " (image " + SourceName(imageButton.Source) + ")" + state, name, SourceName(imageButton.Source), () => ((IButtonController)imageButton).SendClicked(), null, enabled);
                        return;
                    case Switch toggle:
                        Add("  switch " + (name ?? "?") + " = " + (toggle.IsToggled ? "on" : "off") + state, name, null, () => toggle.IsToggled = !toggle.IsToggled, null, enabled);
                        return;
                    case CheckBox check:
                        Add("  checkbox " + (name ?? "?") + " = " + (check.IsChecked ? "on" : "off") + state, name, null, () => check.IsChecked = !check.IsChecked, null, enabled);
                        return;
                    case Picker picker:
                        var choices = picker.Items.ToList();
                        Add("  picker " + (name ?? "?") + " = \"" + picker.SelectedItem + "\" " + string.Join(" ", choices.Select(c => "[" + c + "]")) + state,
                            name, null, null, t => picker.SelectedIndex = choices.FindIndex(c => string.Equals(c, t, StringComparison.OrdinalIgnoreCase)), enabled);
                        return;
                    case Image image:
                        if (tap != null)
                            Add("  tap " + (name ?? SourceName(image.Source)) + " (image " + SourceName(image.Source) + ")", name, SourceName(image.Source), tap);
                        return;
                    case ListView list:
                        PrintList(list, name);
                        return;
                    case WebView web:
                        Add("  web " + (name ?? "?") + ": " + (web.Source as UrlWebViewSource)?.Url + (Platform.GetRenderer(web) is WebViewRenderer browser && browser.PageText != null ? " | " + browser.PageText : ""), name);
                        return;
                    case ActivityIndicator busy:
                        if (busy.IsRunning)
                            Add("  busy");
                        return;
                    case Xamarin.Forms.Maps.Map map:
                        Add("  map " + (name ?? "?") + ": " + string.Join(", ", map.Pins.Select(p => "pin \"" + p.Label + "\" " + p.Position.Latitude.ToString(CultureInfo.InvariantCulture) + "," + p.Position.Longitude.ToString(CultureInfo.InvariantCulture))), name);
                        return;
                }
                if (tap != null)
                {
                    var inside = string.Join(" ", Texts(element));
                    Add("  tap " + (name ?? "?") + ": \"" + (inside.Length > 60 ? inside.Substring(0, 60) + "..." : inside) + "\"", name, inside, tap);
                }
                else if (!(element is Layout) && !(element is ContentView) && element is View && Platform.GetRenderer((View)element) != null)
                    Add("  view " + element.GetType().Name + (name != null ? " " + name : ""), name);
                foreach (var child in Platform.VisibleChildren(element))
                    Print(child);
            }

            void PrintPage(Page page)
            {
                switch (page)
                {
                    case TabbedPage tabbed:
                        Add("  tabs " + string.Join(" ", tabbed.Children.Select(c => "[" + c.Title + "]" + (c == tabbed.CurrentPage ? "*" : ""))));
                        foreach (var child in tabbed.Children)
                        {
                            var tab = child;
                            Items.Add(new Item { Layer = Layer, Text = tab.Title, Tap = () => tabbed.CurrentPage = tab });
                        }
                        break;
                    case ContentPage content:
                        Add("== " + page.GetType().Name + (string.IsNullOrEmpty(page.Title) ? "" : " \"" + page.Title + "\""));
                        foreach (var tool in page.ToolbarItems)
                        {
                            var menu = tool;
                            Add("  toolbar \"" + menu.Text + "\"", null, menu.Text, () => ((IMenuItemController)menu).Activate());
                        }
                        break;
                }
                foreach (var child in Platform.VisibleChildren(page))
                    Print(child);
            }

            void PrintList(ListView list, string name)
            {
                var cells = new List<(string text, Action tap)>();
                ITemplatedItemsList<Cell> templated = list.TemplatedItems;
                if (list.IsGroupingEnabled)
                {
                    for (int g = 0; g < templated.Count; g++)
                    {
                        var group = templated.GetGroup(g);
                        cells.Add(("[" + CellText(group.HeaderContent) + "]", null));
                        for (int i = 0; i < group.Count; i++)
                        {
                            int gi = g, ii = i;
                            cells.Add((CellText(group[i]), () => list.NotifyRowTapped(gi, ii, null)));
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < templated.Count; i++)
                    {
                        int index = i;
                        cells.Add((CellText(templated[i]), () => list.NotifyRowTapped(index, null)));
                    }
                }
                Add("  list " + (name ?? "?") + ": " + cells.Count(c => c.tap != null) + " items", name);
                // Only the first 30 cells are shown and tappable, where a real list reaches every
                // row by scrolling.
                foreach (var (text, tap) in cells.Take(30))
                    Add("    - " + text, null, tap != null ? text : null, tap);
            }

            static string CellText(Cell cell)
            {
                switch (cell)
                {
                    case TextCell text:
                        return text.Text + (string.IsNullOrEmpty(text.Detail) ? "" : " | " + text.Detail);
                    case ViewCell view:
                        return string.Join(" | ", Texts(view.View));
                    default:
                        return cell?.BindingContext?.ToString();
                }
            }

            static IEnumerable<string> Texts(Element element)
            {
                if (element is VisualElement visual && !visual.IsVisible)
                    yield break;
                if (element is Label label && !string.IsNullOrEmpty(LabelText(label)))
                    yield return LabelText(label);
                if (element is Button button && !string.IsNullOrEmpty(button.Text))
                    yield return button.Text;
                foreach (var child in Platform.VisibleChildren(element))
                    foreach (var text in Texts(child))
                        yield return text;
            }

            static string LabelText(Label label)
            {
                return label.Text ?? (label.FormattedText == null ? null : string.Concat(label.FormattedText.Spans.Select(s => s.Text)));
            }

            static string Placeholder(string text, string placeholder)
            {
                return string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(placeholder) ? " (" + placeholder + ")" : "";
            }

            static string SourceName(ImageSource source)
            {
                switch (source)
                {
                    case FileImageSource file:
                        return file.File;
                    case UriImageSource uri:
                        return uri.Uri?.ToString();
                    default:
                        return source?.GetType().Name;
                }
            }
        }
    }
}
