// Stands in for the Android device and the Xamarin.Forms Android platform's headless work: the app's
// process (application object, activity back stack and lifecycle, intents), the Forms pages shown by the
// activity (which page is visible, Appearing/Disappearing, layout to the screen's size, renderers for
// elements whose types have one registered), the dialogs Forms asks for, and what the app opened.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;
using AListView = Android.Widget.ListView;
using Application = Xamarin.Forms.Application;

namespace AndroidDevice
{
    public sealed class Phone
    {
        public const int WidthPixels = 1080;
        public const int HeightPixels = 1920;
        public const float Density = 3f;
        public const double ScreenWidth = WidthPixels / Density;
        public const double ScreenHeight = HeightPixels / Density;
        /// <summary>How many rows of a list fit on the screen before it is scrolled.</summary>
        const int ScreenRows = 8;

        static readonly Lazy<Phone> Instance = new Lazy<Phone>(() => new Phone());
        static readonly object NoRenderer = new object();

        readonly List<Activity> _activities = new List<Activity>();
        readonly ConditionalWeakTable<Element, object> _renderers = new ConditionalWeakTable<Element, object>();
        readonly ConditionalWeakTable<ListView, Rows> _rows = new ConditionalWeakTable<ListView, Rows>();
        readonly ConditionalWeakTable<ListView, AListView> _nativeLists = new ConditionalWeakTable<ListView, AListView>();
        List<Page> _shown = new List<Page>();
        Activity _formsActivity;
        bool _dialogsHooked;

        Phone()
        {
            Loop = new MainLoop();
            Loop.Drained += Refresh;
            Screen = new Screen(this);
        }

        public static Phone Current => Instance.Value;

        public MainLoop Loop { get; }

        public Screen Screen { get; }

        /// <summary>The Forms application the activity shows.</summary>
        public Application FormsApplication { get; private set; }

        public Activity TopActivity => _activities.LastOrDefault();

        /// <summary>What the app opened (URIs, mail, shares), oldest first.</summary>
        public List<string> Opened { get; } = new List<string>();

        /// <summary>The alerts and action sheets Forms pages asked for, oldest first.</summary>
        internal List<Dialog> Dialogs { get; } = new List<Dialog>();

        /// <summary>The device log.</summary>
        public static void Log(string tag, string message) => Console.Error.WriteLine($"{tag}: {message}");

        /// <summary>
        /// Starts the app as Android does: creates its application class and runs OnCreate, then starts the
        /// launcher activity with an intent carrying the extras.
        /// </summary>
        public void Launch(Type application, Type activity, IDictionary<string, string> extras)
        {
            Loop.Post(() =>
            {
                var app = (Android.App.Application)Activator.CreateInstance(application);
                Android.App.Application.Current = app;
                app.OnCreate();
                var intent = new Intent(app, activity);
                foreach (var extra in extras)
                    intent.PutExtra(extra.Key, extra.Value);
                StartActivity(intent);
            });
        }

        /// <summary>Runs a command of the screen (Screen.Execute, or wait) and answers the settled screen, after any error.</summary>
        public string Command(string line)
        {
            line = line.Trim();
            string error = line.StartsWith("wait ", StringComparison.Ordinal) ? Wait(line.Substring(5).Trim()) : Loop.Invoke(() => Screen.Execute(line));
            return (error == null ? "" : "error: " + error + "\n") + Settle();
        }

        /// <summary>
        /// Waits until the app has settled (main loop idle, no request under way, the screen unchanged for
        /// 300 ms; 30 s at most) and answers the screen.
        /// </summary>
        public string Settle()
        {
            var limit = Stopwatch.StartNew();
            var stable = Stopwatch.StartNew();
            string last = null;
            while (true)
            {
                Thread.Sleep(50);
                bool timedOut = limit.Elapsed > TimeSpan.FromSeconds(30);
                if (!timedOut && (!Loop.Idle || ModernHttpClient.NativeMessageHandler.Pending > 0))
                {
                    stable.Restart();
                    continue;
                }
                var text = Loop.Invoke(Screen.Render);
                if (text != last)
                {
                    last = text;
                    stable.Restart();
                }
                else if (stable.ElapsedMilliseconds >= 300 || timedOut)
                    return text;
            }
        }

        string Wait(string text)
        {
            var limit = Stopwatch.StartNew();
            while (limit.Elapsed < TimeSpan.FromSeconds(30))
            {
                if (Loop.Invoke(Screen.Render).IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    return null;
                Thread.Sleep(200);
            }
            return $"{text} did not show in 30 s";
        }

        /// <summary>An intent for an activity class starts it; a view, send or chooser intent shows as opened.</summary>
        internal void StartActivity(Intent intent)
        {
            if (intent.Component != null)
            {
                Loop.Post(() => Open(intent));
                return;
            }
            // The app targets API 30: a file:// URI handed to another app is refused (StrictMode).
            var target = intent.Action == Intent.ActionChooser ? intent.Extras?.Get(Intent.ExtraIntent) as Intent : intent;
            if (target?.Extras?.Get(Intent.ExtraStream) is Android.Net.Uri stream && stream.ToString().StartsWith("file://", StringComparison.Ordinal))
                throw new Android.OS.FileUriExposedException(stream + " exposed beyond app through ClipData.Item.getUri()");
            var shown = Describe(intent) ?? throw new InvalidOperationException($"No Activity found to handle Intent {{ act={intent.Action} }}");
            Loop.Post(() => Opened.Add(shown));
        }

        static string Describe(Intent intent)
        {
            switch (intent?.Action)
            {
                case Intent.ActionView:
                    return intent.Data?.ToString();
                case Intent.ActionChooser:
                    return $"chooser {intent.Extras?.Get(Intent.ExtraTitle)}: " + Describe(intent.Extras?.Get(Intent.ExtraIntent) as Intent);
                case Intent.ActionSend:
                    var parts = new[] { Intent.ExtraSubject, Intent.ExtraText, Intent.ExtraStream }
                        .Select(key => intent.Extras?.Get(key)?.ToString())
                        .Where(part => !string.IsNullOrEmpty(part));
                    return $"share {intent.Type}: " + string.Join(" | ", parts);
                default:
                    return null;
            }
        }

        void Open(Intent intent)
        {
            var previous = TopActivity;
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            previous?.Pause();
            _activities.Add(activity);
            activity.Create();
            activity.Start();
            activity.Resume();
            if (previous == null)
                return;
            previous.Stop();
            if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
            {
                _activities.Remove(previous);
                previous.Destroy();
            }
        }

        internal void Finish(Activity activity)
        {
            Loop.Post(() =>
            {
                if (!_activities.Contains(activity))
                    return;
                bool top = activity == TopActivity;
                if (top)
                    activity.Pause();
                _activities.Remove(activity);
                if (top && TopActivity != null)
                {
                    TopActivity.Start();
                    TopActivity.Resume();
                }
                if (top)
                    activity.Stop();
                activity.Destroy();
                if (_activities.Count == 0)
                    Log("ActivityManager", "the app's last activity finished");
            });
        }

        internal void Quit()
        {
            foreach (var activity in _activities.ToList())
                Finish(activity);
        }

        internal void InitForms()
        {
            Device.PlatformServices = new PlatformServices(this);
            Device.Info = new DeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportCellAttribute), typeof(ExportImageSourceHandlerAttribute) });
            if (_dialogsHooked)
                return;
            _dialogsHooked = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) => Dialogs.Add(new AlertDialog(this, args)));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) => Dialogs.Add(new ActionSheetDialog(this, args)));
        }

        internal void Show(Activity activity, Application application)
        {
            _formsActivity = activity;
            FormsApplication = application;
            // As on Android, the modal stack belongs to the main page shown: a new main page starts with none.
            application.NavigationProxy.Inner = new ModalNavigation();
            application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(Application.MainPage))
                    application.NavigationProxy.Inner = new ModalNavigation();
            };
        }

        /// <summary>The platform's navigation of the application: modal pages over the main page.</summary>
        sealed class ModalNavigation : INavigation
        {
            readonly List<Page> _modals = new List<Page>();

            public IReadOnlyList<Page> ModalStack => _modals.ToList();

            public IReadOnlyList<Page> NavigationStack => new List<Page>();

            public Task PushModalAsync(Page page) => PushModalAsync(page, true);

            public Task PushModalAsync(Page page, bool animated)
            {
                _modals.Add(page);
                return Task.CompletedTask;
            }

            public Task<Page> PopModalAsync() => PopModalAsync(true);

            public Task<Page> PopModalAsync(bool animated)
            {
                var page = _modals.LastOrDefault();
                if (page != null)
                    _modals.RemoveAt(_modals.Count - 1);
                return Task.FromResult(page);
            }

            static Exception Unsupported() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

            public void InsertPageBefore(Page page, Page before) => throw Unsupported();
            public Task<Page> PopAsync() => throw Unsupported();
            public Task<Page> PopAsync(bool animated) => throw Unsupported();
            public Task PopToRootAsync() => throw Unsupported();
            public Task PopToRootAsync(bool animated) => throw Unsupported();
            public Task PushAsync(Page page) => throw Unsupported();
            public Task PushAsync(Page page, bool animated) => throw Unsupported();
            public void RemovePage(Page page) => throw Unsupported();
        }

        /// <summary>The back button in a Forms activity: the top page first, then the top modal is popped.</summary>
        internal bool SendBackButtonPressed(Application application)
        {
            var modals = application.NavigationProxy.ModalStack;
            var root = modals.Count > 0 ? modals[modals.Count - 1] : application.MainPage;
            if (root?.SendBackButtonPressed() == true)
                return true;
            if (modals.Count == 0)
                return false;
            application.NavigationProxy.PopModalAsync();
            return true;
        }

        /// <summary>The page on top while the Forms activity is in front: the top modal, else the main page.</summary>
        Page TopPage()
        {
            if (FormsApplication == null || TopActivity != _formsActivity)
                return null;
            var modals = FormsApplication.NavigationProxy.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : FormsApplication.MainPage;
        }

        /// <summary>The page the user sees: the current page inside the top page's containers.</summary>
        internal Page LeafPage => Chain(TopPage()).LastOrDefault();

        static IEnumerable<Page> Chain(Page page)
        {
            while (page != null)
            {
                yield return page;
                if (page is FlyoutPage flyout)
                {
                    if (flyout.IsPresented)
                        foreach (var shown in Chain(flyout.Flyout))
                            yield return shown;
                    page = flyout.Detail;
                }
                else
                    page = (page as IPageContainer<Page>)?.CurrentPage;
            }
        }

        /// <summary>
        /// After the main loop's work: gives the visible pages and layers platform views (renderers) and the
        /// screen's size, then sends Appearing to the pages that became visible and Disappearing to those hidden.
        /// </summary>
        void Refresh()
        {
            Screen.Poll();
            for (int pass = 0; pass < 5; pass++)
            {
                var top = TopPage();
                var layers = top == null ? new List<Screen.Layer>() : Screen.Layers();
                var roots = new List<Element>();
                if (top != null)
                    roots.Add(top);
                roots.AddRange(layers.Select(layer => layer.Root));
                var appearingRows = new List<(ListView, Cell)>();
                foreach (var root in roots)
                    Realize(root, appearingRows);
                foreach (var root in roots.OfType<VisualElement>())
                    LayOut(root, ScreenWidth, ScreenHeight);
                // A row's Appearing reaches its list's ItemAppearing too.
                foreach (var (list, cell) in appearingRows)
                    cell.SendAppearing();
                var pages = Chain(top).Concat(layers.SelectMany(layer => Chain(layer.Root as Page))).ToList();
                if (pages.SequenceEqual(_shown))
                    return;
                var hidden = _shown.Where(page => !pages.Contains(page)).ToList();
                var appearing = pages.Where(page => !_shown.Contains(page)).ToList();
                _shown = pages;
                foreach (var page in hidden)
                    page.SendDisappearing();
                foreach (var page in appearing)
                    page.SendAppearing();
            }
        }

        static void LayOut(VisualElement element, double width, double height)
        {
            var bounds = new Rectangle(0, 0, width, height);
            if (element.Bounds != bounds)
                element.Layout(bounds);
        }

        void Realize(Element element, List<(ListView, Cell)> appearingRows)
        {
            if (element is VisualElement visual)
                ((IVisualElementController)visual).IsPlatformEnabled = true;
            Attach(element);
            if (element is ListView list)
                foreach (var cell in ShownRows(list))
                    if (_rows.GetOrCreateValue(list).Appeared.Add(cell))
                        appearingRows.Add((list, cell));
            foreach (var child in Children(element).ToList())
            {
                Realize(child, appearingRows);
                // A list lays out its rows, header and footer at its width.
                if (element is ListView rows)
                {
                    var row = (child as ViewCell)?.View ?? child as View;
                    if (row != null && row.Width != ScreenWidth)
                        LayOut(row, ScreenWidth, RowHeight(rows, child as Cell, row));
                }
            }
        }

        static double RowHeight(ListView list, Cell cell, View row)
        {
            if (cell != null && cell.Height > 0)
                return cell.Height;
            if (cell != null && !list.HasUnevenRows && list.RowHeight > 0)
                return list.RowHeight;
            return Math.Max(1, row.Measure(ScreenWidth, double.PositiveInfinity).Request.Height);
        }

        /// <summary>Makes the element's registered renderer, once, as the platform does when the element is shown.</summary>
        void Attach(Element element)
        {
            if (_renderers.TryGetValue(element, out _))
                return;
            _renderers.AddOrUpdate(element, NoRenderer);
            try
            {
                var type = Registrar.Registered.GetHandlerTypeForObject(element);
                var context = Forms.Context ?? TopActivity;
                if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type) && element is VisualElement visual)
                {
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
                    _renderers.AddOrUpdate(element, renderer);
                    renderer.SetElement(visual);
                }
                else if (type != null && typeof(CellRenderer).IsAssignableFrom(type) && element is Cell cell)
                {
                    var renderer = (CellRenderer)Activator.CreateInstance(type);
                    _renderers.AddOrUpdate(element, renderer);
                    renderer.GetCell(cell, null, NativeList(cell.Parent as ListView), context);
                }
            }
            catch (Exception e)
            {
                Log("AndroidRuntime", $"renderer of {element.GetType().Name}: {e}");
            }
        }

        AListView NativeList(ListView list) =>
            list == null ? null : NativeViewOf(list) as AListView ?? _nativeLists.GetValue(list, key => new AListView(Forms.Context));

        /// <summary>The native control of the element's renderer, if it has one.</summary>
        internal AView NativeViewOf(Element element) =>
            _renderers.TryGetValue(element, out var renderer) && renderer is IVisualElementRenderer visual
                ? (visual as INativeViewRenderer)?.NativeView ?? visual.View
                : null;

        /// <summary>What the screen shows inside an element: a list's header, its rows on the screen and its footer.</summary>
        internal IEnumerable<Element> Children(Element element)
        {
            switch (element)
            {
                case ListView list:
                    return new Element[] { list.HeaderElement }.Concat(ShownRows(list)).Concat(new Element[] { list.FooterElement }).Where(e => e != null);
                case ViewCell cell:
                    return cell.View == null ? Enumerable.Empty<Element>() : new Element[] { cell.View };
                case Cell _:
                    return Enumerable.Empty<Element>();
                default:
                    return ((IElementController)element).LogicalChildren;
            }
        }

        IEnumerable<Cell> ShownRows(ListView list)
        {
            var rows = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var state = _rows.GetOrCreateValue(list);
            int shown = Math.Min(rows.Count, state.Window);
            for (int i = 0; i < shown; i++)
            {
                // A recycling list makes a new cell at each ask: the row on the screen keeps its cell while it shows the same item.
                if (list.CachingStrategy != ListViewCachingStrategy.RecycleElement)
                    yield return rows[i];
                else
                {
                    if (!state.Cells.TryGetValue(i, out var cell) || cell.BindingContext != rows.ListProxy[i])
                        state.Cells[i] = cell = rows[i];
                    yield return cell;
                }
            }
        }

        /// <summary>Scrolling a list to its end brings all its rows onto the screen.</summary>
        internal void ScrollToEnd(ListView list)
        {
            var rows = _rows.GetOrCreateValue(list);
            rows.Window = Math.Max(rows.Window, ((ITemplatedItemsView<Cell>)list).TemplatedItems.Count);
        }

        sealed class Rows
        {
            public int Window = ScreenRows;
            public readonly HashSet<Cell> Appeared = new HashSet<Cell>();
            public readonly Dictionary<int, Cell> Cells = new Dictionary<int, Cell>();
        }
    }

    /// <summary>Renderers that show a native control.</summary>
    interface INativeViewRenderer
    {
        AView NativeView { get; }
    }

    /// <summary>A dialog over the screen: its buttons in the order shown, and what typing into it sets.</summary>
    public abstract class Dialog
    {
        public abstract string Title { get; }

        public abstract string Message { get; }

        public abstract IReadOnlyList<string> Buttons { get; }

        /// <summary>The typed value of a dialog that takes one (a date prompt), else null.</summary>
        public virtual string Input
        {
            get => null;
            set => throw new InvalidOperationException("the dialog takes no input");
        }

        /// <summary>Closes the dialog with the button.</summary>
        public abstract void Tap(string button);

        /// <summary>The back button: closes the dialog as cancelled.</summary>
        public abstract void Cancel();
    }

    sealed class AlertDialog : Dialog
    {
        readonly Phone _phone;
        readonly AlertArguments _args;

        public AlertDialog(Phone phone, AlertArguments args)
        {
            _phone = phone;
            _args = args;
        }

        public override string Title => _args.Title;
        public override string Message => _args.Message;
        public override IReadOnlyList<string> Buttons => new[] { _args.Accept, _args.Cancel }.Where(b => b != null).ToList();

        public override void Tap(string button)
        {
            _phone.Dialogs.Remove(this);
            _args.SetResult(button == _args.Accept);
        }

        public override void Cancel()
        {
            _phone.Dialogs.Remove(this);
            _args.SetResult(false);
        }
    }

    sealed class ActionSheetDialog : Dialog
    {
        readonly Phone _phone;
        readonly ActionSheetArguments _args;

        public ActionSheetDialog(Phone phone, ActionSheetArguments args)
        {
            _phone = phone;
            _args = args;
        }

        public override string Title => _args.Title;
        public override string Message => "";
        public override IReadOnlyList<string> Buttons =>
            new[] { _args.Destruction }.Concat(_args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { _args.Cancel }).Where(b => b != null).ToList();

        public override void Tap(string button)
        {
            _phone.Dialogs.Remove(this);
            _args.SetResult(button);
        }

        public override void Cancel()
        {
            _phone.Dialogs.Remove(this);
            _args.SetResult(_args.Cancel);
        }
    }
}
