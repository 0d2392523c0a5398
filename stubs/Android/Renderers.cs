// Stands in for the renderer bases of Xamarin.Forms.Platform.Android. A renderer is an Android view
// that the device makes for an element of the visible page whose type has a registered renderer
// (Context constructor, SetElement, OnElementChanged, then OnElementPropertyChanged on each change).
// The bases create their native control in OnElementChanged, as the real ones do: text controls carry
// the text both ways and the keyboard's Done, buttons their clicks, the web view its source.
using System.ComponentModel;
using AndroidDevice;
using AButton = Android.Widget.Button;
using AListView = Android.Widget.ListView;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;
using AWebView = Android.Webkit.WebView;
using Context = Android.Content.Context;
using EditText = Android.Widget.EditText;
using ImeAction = Android.Views.InputMethods.ImeAction;
using TextView = Android.Widget.TextView;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : System.EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public class FormsViewGroup : AViewGroup
    {
        public FormsViewGroup(Context context) : base(context)
        {
        }
    }

    public class FormsEditText : EditText
    {
        public FormsEditText(Context context) : base(context)
        {
        }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer, IEffectControlProvider, INativeViewRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        /// <summary>The native control the renderer shows (the view itself where it has none).</summary>
        internal virtual AView NativeView => this;

        AView INativeViewRenderer.NativeView => NativeView;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;
            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(oldElement, element));
            if (element != null)
                ((IElementController)element).EffectControlProvider = this;
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(NativeView);
            }
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        internal override AView NativeView => (AView)Control ?? this;

        protected void SetNativeControl(TNativeView control) => Control = control;
    }

    public class BoxRenderer : VisualElementRenderer<BoxView>
    {
        public BoxRenderer(Context context) : base(context)
        {
        }
    }

    /// <summary>Text typed into the EditText goes to the element and the element's text to the EditText.</summary>
    static class TextSync
    {
        public static FormsEditText Create(Context context, InputView element)
        {
            var editText = new FormsEditText(context) { Text = element.Text };
            editText.TextChanged += (sender, e) => ((IElementController)element).SetValueFromRenderer(InputView.TextProperty, e.Text);
            return editText;
        }

        public static void Update(TextView control, InputView element, PropertyChangedEventArgs e)
        {
            if (control != null && e.PropertyName == InputView.TextProperty.PropertyName)
                control.Text = element.Text;
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        public EntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || Control != null)
                return;
            SetNativeControl(TextSync.Create(Context, e.NewElement));
            // The keyboard's Done completes the entry.
            Control.EditorAction += (sender, args) =>
            {
                if (args.ActionId != ImeAction.Done)
                    return;
                ((IEntryController)Element).SendCompleted();
                args.Handled = true;
            };
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only Text is carried to the native control in this stub, whereas the Xamarin.Forms
            // EntryRenderer and EditorRenderer also apply properties such as placeholder, colors,
            // keyboard and password mode.
            TextSync.Update(Control, Element, e);
        }
    }

    public class EditorRenderer : ViewRenderer<Editor, FormsEditText>
    {
        public EditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
                SetNativeControl(TextSync.Create(Context, e.NewElement));
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            TextSync.Update(Control, Element, e);
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || Control != null)
                return;
            SetNativeControl(new AButton(Context) { Text = e.NewElement.Text });
            Control.Click += (sender, args) => ((IButtonController)Element)?.SendClicked();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Only Text is carried here; the Xamarin.Forms ButtonRenderer also applies font,
            // colors, image and enabled state.
            if (Control != null && e.PropertyName == Button.TextProperty.PropertyName)
                Control.Text = Element.Text;
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        public ListViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            // The list view gets no adapter in this stub, so none of the element's items are
            // shown, whereas the Xamarin.Forms ListViewRenderer fills the native list from the
            // element's items.
            if (e.NewElement != null && Control == null)
                SetNativeControl(new AListView(Context));
        }
    }

    /// <summary>Loads the element's HTML (with the app's asset folder as base URL) or URL into the Android web view.</summary>
    public class WebViewRenderer : ViewRenderer<WebView, AWebView>, IWebViewDelegate
    {
        const string AssetBaseUrl = "file:///android_asset/";

        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            if (Control == null)
                SetNativeControl(new AWebView(Context));
            e.NewElement.Source?.Load(this);
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
                Element.Source?.Load(this);
        }

        public void LoadHtml(string html, string baseUrl) => Control.LoadDataWithBaseURL(baseUrl ?? AssetBaseUrl, html, "text/html", "UTF-8", null);

        public void LoadUrl(string url) => Control.LoadUrl(url);
    }

    public class CellRenderer : IRegisterable
    {
        public AView GetCell(Cell item, AView convertView, AViewGroup parent, Context context) => GetCellCore(item, convertView, parent, context);

        protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, Context context) => convertView ?? new AViewGroup(context);
    }

    /// <summary>
    /// ViewCellRenderer keeps the base GetCellCore here, so a ViewCell shows the recycled view or
    /// an empty view group instead of its View rendered natively, as Xamarin.Forms does.
    /// </summary>
    public class ViewCellRenderer : CellRenderer
    {
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView>
    {
    }
}
