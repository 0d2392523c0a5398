/*
 * Renders BorderlessEditor on Android as an editor with no native background and with a keyboard
 * Done action. OnElementChanged stores the element in the editor field and hooks the control's
 * EditorAction. OnEditorAction then calls the element's Complete when Done is pressed or an Enter
 * key event arrives, and consumes that action. When IsAutoGrow is set, the visible lines are
 * capped at the element's MaxLines.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using TelleRo.Droid;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TelleRo.Controls;

[assembly: ExportRenderer(typeof(BorderlessEditor), typeof(TelleRo.Droid.Renderers.BorderlessEditorRenderer))]
namespace TelleRo.Droid.Renderers
{
    public class BorderlessEditorRenderer : EditorRenderer
    {
        /// <summary>
        /// Set in OnElementChanged; the key and action handlers call Complete on it and skip that
        /// call while it is null.
        /// </summary>
        private BorderlessEditor editor;
        public BorderlessEditorRenderer(Context context) : base(context)
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);

            if (Control != null && e.NewElement != null)
            {
                // Clearing the background drawable removes the native underline.
                Control.Background = null;

                var view = e.NewElement as BorderlessEditor;
                if (view != null)
                {
                    editor = view;
                    Control.ImeOptions = ImeAction.Done;
                    // The multi-line IME flag and no horizontal scrolling keep text wrapping across
                    // lines while the Done action is still shown.
                    Control.InputType = InputTypes.ClassText | InputTypes.TextFlagImeMultiLine;
                    Control.SetHorizontallyScrolling(false);
                    Control.EditorAction += OnEditorAction;
                    if (view.IsAutoGrow)
                    {
                        Control.SetMaxLines(view.MaxLines);
                        Control.SetHorizontallyScrolling(false);
                    }
                }
            }
        }

        private void OnAfterTextChanged(object sender, AfterTextChangedEventArgs e)
        {
        }

        private void OnBeforeTextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
        }

        private void OnEditorKeyPress(object sender, global::Android.Views.View.KeyEventArgs e)
        {
            // Only the key-down of Enter is acted on and consumed, so no newline is inserted;
            // every other key is left unhandled for the control to process.
            if (e.Event.Action == KeyEventActions.Down && e.KeyCode == Keycode.Enter)
            {
                if (editor != null)
                    editor.Complete();
                e.Handled = true;
            }
            else
            {
                e.Handled = false;
            }
        }

        private void OnEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            // e.Event can be null for a soft-keyboard action, so it is checked before its KeyCode
            // is read.
            if (e.ActionId == ImeAction.Done
                || (e.Event != null && e.Event.KeyCode == Keycode.Enter))
            {
                if (editor != null)
                    editor.Complete();
                e.Handled = true;
            }
            else
            {
                // Leaving other actions unhandled lets the control apply its default behaviour for
                // them.
                e.Handled = false;
            }
        }
    }
}
