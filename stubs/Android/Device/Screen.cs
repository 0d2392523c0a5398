// Stands in for the phone's display and touch screen, as text: prints what the user sees of the app
// (the visible page's elements in tree order, layers over it, dialogs, what was opened) and carries out
// the user's commands (tap, type, enter, back, scroll, swipe, notify) on the main loop. The portable
// stand-ins keep their device-facing state themselves; Screen.StandIns.cs reads and drives it through
// the partial methods below.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using AButton = Android.Widget.Button;
using AWebView = Android.Webkit.WebView;
using EditText = Android.Widget.EditText;

namespace AndroidDevice
{
    public sealed partial class Screen
    {
        readonly Phone _phone;
        VisualElement _focused;

        internal Screen(Phone phone)
        {
            _phone = phone;
        }

        /// <summary>What shows over the page: an open side menu or a popup, with its header line.</summary>
        public sealed class Layer
        {
            public Layer(string header, Element root)
            {
                Header = header;
                Root = root;
            }

            public string Header { get; }

            public Element Root { get; }
        }

        /// <summary>Adds the layers the stand-ins show over the page, bottom first.</summary>
        partial void AddStandInLayers(List<Layer> layers);

        /// <summary>Adds the dialogs the stand-ins show, oldest first.</summary>
        partial void AddStandInDialogs(List<Dialog> dialogs);

        /// <summary>Sets the title of a loading indicator a stand-in shows.</summary>
        partial void GetStandInLoading(ref string loading);

        /// <summary>Called after each burst of main-loop work: takes what the stand-ins opened into Phone.Opened.</summary>
        partial void PollStandIns();

        /// <summary>Carries out a command that needs a stand-in (swipe, notify); sets error to null when done.</summary>
        partial void RunStandInCommand(string verb, string argument, ref string error);

        internal void Poll() => PollStandIns();

        internal List<Layer> Layers()
        {
            var layers = new List<Layer>();
            AddStandInLayers(layers);
            return layers;
        }

        List<Dialog> Dialogs()
        {
            var dialogs = new List<Dialog>(_phone.Dialogs);
            AddStandInDialogs(dialogs);
            return dialogs;
        }

        public string Render()
        {
            var text = new StringBuilder("--- screen ---\n");
            var page = _phone.LeafPage;
            if (page == null)
                text.Append("page: none\n");
            else
            {
                text.Append($"page: {page.GetType().Name} \"{page.Title}\"\n");
                foreach (var item in Items(page))
                    text.Append(item.Line).Append('\n');
                foreach (var layer in Layers())
                {
                    text.Append(layer.Header).Append('\n');
                    foreach (var item in Items(layer.Root))
                        text.Append("  ").Append(item.Line).Append('\n');
                }
            }
            foreach (var dialog in Dialogs())
                text.Append($"dialog: {dialog.Title} | {dialog.Message} | {string.Join(" ", dialog.Buttons.Select(b => "[" + b + "]"))}")
                    .Append(dialog.Input == null ? "" : $" (input: {dialog.Input})").Append('\n');
            string loading = null;
            GetStandInLoading(ref loading);
            if (loading != null)
                text.Append($"loading: {loading}\n");
            foreach (var opened in _phone.Opened)
                text.Append($"opened: {opened}\n");
            return text.Append("--- end ---\n").ToString();
        }

        /// <summary>Carries out a command; answers an error, or null.</summary>
        public string Execute(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var argument = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                // A loading indicator covers the screen: only a dialog over it, or the back button, takes a touch.
                string loading = null;
                GetStandInLoading(ref loading);
                if (loading != null && verb != "back" && verb != "notify" && Dialogs().Count == 0)
                    return $"the screen is covered by {loading}";
                switch (verb)
                {
                    case "tap": return Tap(argument);
                    case "type": return Type(argument);
                    case "enter": return Enter(argument);
                    case "back": return Back();
                    case "scroll": return Scroll();
                }
                string error = verb == "swipe" ? "nothing to swipe" : verb == "notify" ? "no notification service on the device" : $"unknown command: {verb}";
                RunStandInCommand(verb, argument, ref error);
                return error;
            }
            catch (Exception e)
            {
                // An exception a command raises is only logged under the crash header, and the
                // command answers no error, so the app keeps running; on Android an uncaught
                // exception on the main thread ends the app's process.
                Phone.Log("AndroidRuntime", "FATAL EXCEPTION: main\n" + e);
                return null;
            }
        }

        sealed class Item
        {
            public string Kind;
            public string Name;
            public string Text;
            public Element Element;
            public List<Item> Parts;

            public string Shown => Kind == "entry" || Kind == "editor" ? $"{Name}: {Text}" : Text;

            public string Line => Kind == "row" ? "row: " + string.Join(" | ", Parts.Select(p => p.Shown))
                : Kind == "entry" || Kind == "editor" ? $"{Kind} {Shown}" : $"{Kind}: {Text}";

            /// <summary>What a tap or a field name is matched against.</summary>
            public string Key => Kind == "row" ? string.Join(" | ", Parts.Select(p => p.Shown)) : Kind == "entry" || Kind == "editor" ? Name : Text;
        }

        static readonly Regex Space = new Regex(@"\s+");

        static string Clean(string text) => Space.Replace(text ?? "", " ").Trim();

        List<Item> Items(Element root)
        {
            var items = new List<Item>();
            Walk(root, items);
            return items;
        }

        void Walk(Element element, List<Item> items)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            switch (element)
            {
                case Label label:
                    Add(items, "label", label, label.FormattedText?.ToString() ?? label.Text);
                    return;
                case Button button:
                    // A button that shows only a picture is seen, and tapped, as that picture.
                    if (string.IsNullOrEmpty(button.Text) && button.ImageSource != null)
                        Add(items, "image", button, FileName(button.ImageSource));
                    else
                        Add(items, "button", button, button.Text);
                    return;
                case ImageButton imageButton:
                    Add(items, "image", imageButton, FileName(imageButton.Source));
                    return;
                case Image image:
                    if (Tappable(image))
                        Add(items, "image", image, FileName(image.Source));
                    return;
                case Entry entry:
                    items.Add(Field("entry", entry, entry.Placeholder, entry.IsPassword));
                    return;
                case Editor editor:
                    items.Add(Field("editor", editor, editor.Placeholder, false));
                    return;
                case WebView web:
                    var native = _phone.NativeViewOf(web) as AWebView;
                    var page = native != null ? native.PageText : Android.Webkit.HtmlText.Text((web.Source as HtmlWebViewSource)?.Html ?? (web.Source as UrlWebViewSource)?.Url ?? "");
                    var links = native?.Links.Select(link => new Item { Kind = "link", Text = Clean(link.Text), Name = link.Href, Element = web }).ToList();
                    if (page != "")
                        items.Add(new Item { Kind = "web", Text = page, Element = web, Parts = links });
                    return;
                case Cell cell:
                    var row = new Item { Kind = "row", Element = cell, Parts = new List<Item>() };
                    if (cell is TextCell textCell)
                    {
                        Add(row.Parts, "label", cell, textCell.Text);
                        Add(row.Parts, "label", cell, textCell.Detail);
                    }
                    foreach (var child in _phone.Children(cell))
                        Walk(child, row.Parts);
                    if (row.Parts.Count > 0)
                        items.Add(row);
                    return;
            }
            foreach (var child in _phone.Children(element).ToList())
                Walk(child, items);
        }

        static void Add(List<Item> items, string kind, Element element, string text)
        {
            if (!string.IsNullOrWhiteSpace(text))
                items.Add(new Item { Kind = kind, Element = element, Text = Clean(text) });
        }

        static Item Field(string kind, InputView field, string placeholder, bool password)
        {
            var text = field.Text ?? "";
            return new Item
            {
                Kind = kind,
                Element = field,
                Name = Clean(string.IsNullOrWhiteSpace(placeholder) ? field.StyleId : placeholder),
                Text = password ? new string('*', text.Length) : Clean(text),
            };
        }

        static string FileName(ImageSource source) =>
            source is FileImageSource file ? file.File : (source as UriImageSource)?.Uri?.Segments.LastOrDefault();

        /// <summary>An image the user can tap: it or a view around it has a tap gesture, or it is in a list row.</summary>
        static bool Tappable(Element element)
        {
            for (var e = element; e != null && !(e is Page); e = e.Parent)
                if (e is Cell || (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
                    return true;
            return false;
        }

        /// <summary>The elements the user can reach, topmost layer first.</summary>
        List<Item> Reachable()
        {
            var roots = Layers().Select(layer => layer.Root).Reverse().ToList();
            if (_phone.LeafPage != null)
                roots.Add(_phone.LeafPage);
            var items = new List<Item>();
            foreach (var item in roots.SelectMany(Items))
            {
                items.AddRange(item.Parts ?? new List<Item>());
                items.Add(item);
            }
            return items;
        }

        static T Find<T>(IEnumerable<T> candidates, string text, Func<T, string> key) where T : class =>
            candidates.FirstOrDefault(c => string.Equals(key(c)?.Trim(), text, StringComparison.OrdinalIgnoreCase))
            ?? candidates.FirstOrDefault(c => key(c)?.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);

        string Tap(string text)
        {
            var dialogs = Dialogs();
            if (dialogs.Count > 0)
            {
                var dialog = dialogs[dialogs.Count - 1];
                var button = Find(dialog.Buttons, text, b => b);
                if (button == null)
                    return $"no button {text} in the dialog";
                dialog.Tap(button);
                return null;
            }
            var reachable = Reachable().Where(i => i.Kind != "web").ToList();
            var item = Find(reachable, text, i => i.Key) ?? FindField(reachable.Where(i => i.Kind == "entry" || i.Kind == "editor").ToList(), text);
            if (item == null)
                return $"nothing called {text} on the screen";
            if (Cover(item.Element) is View cover)
                return TapElement(cover, text);
            switch (item.Kind)
            {
                case "link":
                    (_phone.NativeViewOf(item.Element) as AWebView)?.TapLink(item.Name);
                    return null;
                case "entry":
                case "editor":
                    Focus((VisualElement)item.Element);
                    return null;
                default:
                    return TapElement(item.Element, text);
            }
        }

        /// <summary>A view drawn over the element's centre that takes the touch: a later sibling of it, or of a layout around it,
        /// with a tap gesture there. Null when the touch reaches the element.</summary>
        View Cover(Element element)
        {
            if (!(element is View view))
                return null;
            var point = view.Bounds.Center;
            for (; view.Parent is Layout parent; view = parent)
            {
                var siblings = _phone.Children(parent).OfType<View>().ToList();
                foreach (var sibling in siblings.Skip(siblings.IndexOf(view) + 1).Reverse())
                    if (Taker(sibling, point) is View taker)
                        return taker;
                point = point.Offset(parent.Bounds.X, parent.Bounds.Y);
            }
            return null;
        }

        View Taker(View view, Point point)
        {
            if (!view.IsVisible || view.InputTransparent || !view.Bounds.Contains(point))
                return null;
            var inside = point.Offset(-view.Bounds.X, -view.Bounds.Y);
            foreach (var child in _phone.Children(view).OfType<View>().Reverse())
                if (Taker(child, inside) is View taker)
                    return taker;
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? view : null;
        }

        /// <summary>A touch goes to the element or the nearest view around it that takes it: a button, a tap gesture, a list row.</summary>
        string TapElement(Element element, string text)
        {
            // A touch on a span of a label's formatted text goes to that span's tap gesture.
            var span = (element as Label)?.FormattedText?.Spans.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s.Text)
                && s.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && text.IndexOf(Clean(s.Text), StringComparison.OrdinalIgnoreCase) >= 0);
            if (span != null)
            {
                span.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped((View)element);
                return null;
            }
            for (var e = element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsEnabled)
                    return $"{text} is disabled";
                switch (e)
                {
                    case Button button:
                        if (_phone.NativeViewOf(button) is AButton native)
                            native.PerformClick();
                        else
                            ((IButtonController)button).SendClicked();
                        return null;
                    case ImageButton imageButton:
                        ((IButtonController)imageButton).SendClicked();
                        return null;
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap:
                        tap.SendTapped(view);
                        return null;
                    case Cell cell when cell.Parent is ListView list:
                        var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                        ((IListViewController)list).NotifyRowTapped(rows.IndexOf(cell), cell);
                        return null;
                }
            }
            return $"{text} does not take a tap";
        }

        void Focus(VisualElement element)
        {
            if (_focused == element)
                return;
            if (_focused != null)
                ((IElementController)_focused).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            _focused = element;
            ((IElementController)element).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
        }

        /// <summary>FIELD TEXT: the field is quoted, or the longest field name the argument starts with, or its first word.</summary>
        static (string Field, string Text) SplitField(string argument, IEnumerable<string> names)
        {
            if (argument.StartsWith("\"", StringComparison.Ordinal) && argument.IndexOf('"', 1) is int end && end > 0)
                return (argument.Substring(1, end - 1), argument.Substring(end + 1).TrimStart());
            var name = names.Where(n => !string.IsNullOrEmpty(n) && argument.StartsWith(n + " ", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(n => n.Length).FirstOrDefault();
            if (name != null)
                return (name, argument.Substring(name.Length + 1));
            var space = argument.IndexOf(' ');
            return space < 0 ? (argument, "") : (argument.Substring(0, space), argument.Substring(space + 1));
        }

        /// <summary>A field by its name; one with neither placeholder nor name is known by the text it shows.</summary>
        static Item FindField(List<Item> fields, string name) =>
            Find(fields, name, f => f.Name) ?? Find(fields.Where(f => f.Name == ""), name, f => f.Text);

        List<Item> Fields() => Reachable().Where(i => i.Kind == "entry" || i.Kind == "editor").ToList();

        string Type(string argument)
        {
            var dialogs = Dialogs();
            if (dialogs.Count > 0)
            {
                var dialog = dialogs[dialogs.Count - 1];
                if (dialog.Input == null)
                    return "the dialog takes no input";
                dialog.Input = SplitField(argument, new string[0]).Text;
                return null;
            }
            var fields = Fields();
            var (name, text) = SplitField(argument, fields.Select(f => f.Name));
            var field = FindField(fields, name);
            if (field == null)
                return $"no field {name} on the screen";
            var element = (InputView)field.Element;
            if (!element.IsEnabled)
                return $"{name} is disabled";
            Focus(element);
            // Keys go through the native text control where the element has one, as a keyboard's do, and come after
            // the work the focus change posted (a user types once the field has taken the touch).
            _phone.Loop.Post(() =>
            {
                // Setting Text replaces the field's whole content in one step, whereas keys typed
                // on a real keyboard go in one at a time at the cursor and add to the text the
                // field already held.
                if (_phone.NativeViewOf(element) is EditText editText)
                    editText.Text = text;
                else
                    ((IElementController)element).SetValueFromRenderer(InputView.TextProperty, text);
            });
            return null;
        }

        string Enter(string name)
        {
            var field = FindField(Fields(), name);
            if (field == null)
                return $"no field {name} on the screen";
            if (_phone.NativeViewOf(field.Element) is EditText editText)
                editText.OnEditorAction(Android.Views.InputMethods.ImeAction.Done);
            else if (field.Element is Entry entry)
                ((IEntryController)entry).SendCompleted();
            else
                ((IEditorController)field.Element).SendCompleted();
            return null;
        }

        string Back()
        {
            var dialogs = Dialogs();
            if (dialogs.Count > 0)
            {
                dialogs[dialogs.Count - 1].Cancel();
                return null;
            }
            if (_phone.TopActivity == null)
                return "the app is closed";
            _phone.TopActivity.OnBackPressed();
            return null;
        }

        string Scroll()
        {
            var roots = Layers().Select(layer => layer.Root).ToList();
            if (_phone.LeafPage != null)
                roots.Add(_phone.LeafPage);
            var lists = roots.SelectMany(Descendants).OfType<ListView>().ToList();
            // Every list on the screen is scrolled to its end by one command, and all of its rows
            // then show; on a real device a swipe moves only the list under the finger, by about a
            // screen's height.
            foreach (var list in lists)
                _phone.ScrollToEnd(list);
            return lists.Count == 0 ? "nothing to scroll" : null;
        }

        IEnumerable<Element> Descendants(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (var child in _phone.Children(element).ToList())
                foreach (var descendant in Descendants(child))
                    yield return descendant;
        }
    }
}
