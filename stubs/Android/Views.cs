// Stands in for Android's views (Mono.Android): Android.Views, Android.Widget, Android.Text and
// Android.Webkit as far as the app calls them. Views keep what is set on them and draw nothing; text
// views carry their text and editor actions, buttons their clicks, and the web view loads its page
// (through the device's network) and tells its WebViewClient, as Android does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views.InputMethods;
using AndroidDevice;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }
        public Drawable Background { get; set; }
        public Android.Content.Res.ColorStateList BackgroundTintList { get; set; }
        public bool Focusable { get; set; } = true;
        public bool HorizontalScrollBarEnabled { get; set; } = true;
        public bool VerticalScrollBarEnabled { get; set; } = true;
        public int MeasuredWidth { get; internal set; }
        public int MeasuredHeight { get; internal set; }
        public string ContentDescription { get; set; }
        internal GravityFlags ForegroundGravity { get; private set; }
        internal (int Left, int Top, int Right, int Bottom) Padding { get; private set; }
        internal bool WillNotDraw { get; private set; }

        /// <summary>
        /// Empty in this stub, where Android's View.Draw paints the background, the content and any
        /// children.
        /// </summary>
        public virtual void Draw(Canvas canvas)
        {
        }

        /// <summary>
        /// Does nothing here, whereas Android schedules a redraw that ends in Draw.
        /// </summary>
        public void Invalidate()
        {
        }

        public void SetBackground(Drawable background) => Background = background;

        /// <summary>
        /// Like SetPadding and SetWillNotDraw, this only records the value, where Android would
        /// also lay out or redraw the view.
        /// </summary>
        public void SetForegroundGravity(GravityFlags gravity) => ForegroundGravity = gravity;

        public void SetPadding(int left, int top, int right, int bottom) => Padding = (left, top, right, bottom);

        public void SetWillNotDraw(bool willNotDraw) => WillNotDraw = willNotDraw;

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                Handled = handled;
                KeyCode = keyCode;
                Event = e;
            }

            public bool Handled { get; set; }
            public Keycode KeyCode { get; }
            public KeyEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }
    }

    public class Window : Java.Lang.Object
    {
        /// <summary>
        /// The measured size is fixed at the phone's screen size when the window is made, not found
        /// by a layout pass as on Android.
        /// </summary>
        public View DecorView { get; } = new View(null) { MeasuredWidth = Phone.WidthPixels, MeasuredHeight = Phone.HeightPixels };

        internal WindowManagerFlags Flags { get; private set; }

        /// <summary>
        /// Flags are only recorded, whereas Android applies them to the window: Fullscreen there
        /// hides the status bar.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 1024,
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        CenterVertical = 16,
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1,
    }

    public enum Keycode
    {
        Enter = 66,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Done = 6,
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        TextFlagImeMultiLine = 262144,
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        string _text = "";

        public TextView(Context context) : base(context)
        {
        }

        /// <summary>Setting the text (as the keyboard does) raises TextChanged.</summary>
        public string Text
        {
            get => _text;
            set
            {
                // Setting the same text again raises no TextChanged here, while Android's setText
                // notifies its text watchers even when the text is unchanged.
                if (_text == (value ?? ""))
                    return;
                _text = value ?? "";
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(_text));
            }
        }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public event EventHandler<EditorActionEventArgs> EditorAction;

        public GravityFlags Gravity { get; set; }
        public ImeAction ImeOptions { get; set; }
        public Android.Text.InputTypes InputType { get; set; }
        internal Color HighlightColor { get; private set; }
        internal int MaxLines { get; private set; } = int.MaxValue;
        internal bool HorizontallyScrolling { get; private set; }

        public void SetHighlightColor(Color color) => HighlightColor = color;

        public void SetHorizontallyScrolling(bool whether) => HorizontallyScrolling = whether;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;

        /// <summary>The keyboard's action key: its listeners get the action id, with no key event.</summary>
        public bool OnEditorAction(ImeAction actionCode)
        {
            var args = new EditorActionEventArgs(false, actionCode, null);
            // Only the listeners run, and an unhandled action leads to nothing more; Android's
            // TextView falls back to a default, such as hiding the soft keyboard for Done.
            EditorAction?.Invoke(this, args);
            return args.Handled;
        }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e)
            {
                Handled = handled;
                ActionId = actionId;
                Event = e;
            }

            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Background = new Drawable();
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Background = new Drawable();
        }

        public event EventHandler Click;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public Drawable Drawable { get; private set; }

        public void SetImageBitmap(Bitmap bm) => Drawable = new BitmapDrawable(bm);
    }

    public class AbsListView : ViewGroup
    {
        public AbsListView(Context context) : base(context)
        {
        }

        public Color CacheColorHint { get; set; }

        internal int Selector { get; private set; }

        public void SetSelector(int resID) => Selector = resID;
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class AppCompatButton : Android.Widget.Button
    {
        public AppCompatButton(Context context) : base(context)
        {
        }
    }
}

namespace Android.Webkit
{
    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => ShouldOverrideUrlLoading(view, request.Url.ToString());

        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }

    /// <summary>
    /// Loads HTML or a URL (http through the device's network, file: from the device's disk) on the main
    /// loop, telling its client OnPageStarted and OnPageFinished. The screen reads its page's text and
    /// links; a tapped link goes to the client's ShouldOverrideUrlLoading and loads when that answers false.
    /// </summary>
    public class WebView : Android.Views.ViewGroup
    {
        WebViewClient _client = new WebViewClient();
        int _loads;

        public WebView(Context context) : base(context)
        {
        }

        public int ContentHeight { get; private set; }

        public string Url { get; private set; }

        internal string Html { get; private set; }

        public void SetWebViewClient(WebViewClient client) => _client = client ?? new WebViewClient();

        /// <summary>
        /// mimeType, encoding and historyUrl are ignored, and the data is always read as HTML text.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl) =>
            Load(baseUrl ?? "about:blank", Task.FromResult(data ?? ""));

        public void LoadUrl(string url) => Load(url, Fetch(url));

        static async Task<string> Fetch(string url)
        {
            var uri = new Uri(url, UriKind.RelativeOrAbsolute);
            if (!uri.IsAbsoluteUri)
                return "";
            if (uri.IsFile)
                return File.Exists(uri.LocalPath) ? File.ReadAllText(uri.LocalPath) : "";
            // Other schemes, such as data: URLs, load as an empty page, where Android's WebView
            // renders them.
            if (uri.Scheme != "http" && uri.Scheme != "https")
                return "";
            using var client = new HttpClient(new ModernHttpClient.NativeMessageHandler());
            return await client.GetStringAsync(uri);
        }

        void Load(string url, Task<string> page)
        {
            int load = ++_loads;
            Url = url;
            Phone.Current.Loop.Post(async () =>
            {
                _client.OnPageStarted(this, url, null);
                string html;
                try
                {
                    html = await page;
                }
                catch (Exception e)
                {
                    // A failed fetch is only logged and finishes as an empty page through
                    // OnPageFinished; the client gets no error callback like Android's
                    // OnReceivedError.
                    Phone.Log("WebView", $"{url}: {e.Message}");
                    html = "";
                }
                if (load != _loads)
                    return;
                Html = html;
                // The page is laid out at the screen's width: about 40 characters, 20 pixels a line.
                ContentHeight = (HtmlText.Text(html).Length / 40 + 1) * 20;
                _client.OnPageFinished(this, url);
            });
        }

        internal string PageText => HtmlText.Text(Html ?? "");

        internal IEnumerable<(string Text, string Href)> Links => HtmlText.Links(Html ?? "");

        internal void TapLink(string href)
        {
            var url = Uri.TryCreate(Url, UriKind.Absolute, out var baseUri) && Uri.TryCreate(baseUri, href, out var full) ? full.ToString() : href;
            if (!_client.ShouldOverrideUrlLoading(this, new Request(Android.Net.Uri.Parse(url))))
                LoadUrl(url);
        }

        sealed class Request : IWebResourceRequest
        {
            public Request(Android.Net.Uri url)
            {
                Url = url;
            }

            public Android.Net.Uri Url { get; }
        }
    }

    static class HtmlText
    {
        static readonly Regex Hidden = new Regex(@"<(script|style|head)\b.*?</\1\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        static readonly Regex Tag = new Regex(@"<[^>]*>", RegexOptions.Singleline);
        static readonly Regex Space = new Regex(@"\s+");
        static readonly Regex Anchor = new Regex(@"<a\b[^>]*?href\s*=\s*[""']([^""']*)[""'][^>]*>(.*?)</a\s*>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

        public static string Text(string html) =>
            Space.Replace(WebUtility.HtmlDecode(Tag.Replace(Hidden.Replace(html, " "), " ")), " ").Trim();

        public static IEnumerable<(string, string)> Links(string html) =>
            Anchor.Matches(html).Select(m => (Text(m.Groups[2].Value), WebUtility.HtmlDecode(m.Groups[1].Value)));
    }
}
