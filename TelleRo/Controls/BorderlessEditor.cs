/*
 * Editor that sets the Lato font for each platform, can grow as text is typed, and has a Completed
 * event that is raised by calling Complete. Setting IsAutoGrow attaches or detaches one shared
 * static TextChanged handler, which asks the layout to measure the editor again.
 */
using System;
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class BorderlessEditor: Editor
    {
        public BorderlessEditor()
        {
            switch(Device.RuntimePlatform)
            {
                case "iOS":
                    FontFamily = "Lato-Regular";
                    break;
                case "Android":
                    FontFamily = "Lato-Regular.ttf#Lato-Regular";
                    break;
                default:
                    break;
            }
        }

        public static readonly BindableProperty IsAutoGrowProperty
            = BindableProperty.Create(
                nameof(IsAutoGrow),
                typeof(bool),
                typeof(BorderlessEditor),
                false,
                defaultBindingMode: BindingMode.OneWay,
                propertyChanged: (bindable, oldValue, newValue) =>
                {
                    var editor = bindable as BorderlessEditor;
                    if (editor == null) return;
                    // The handler is removed first, so turning the flag on never leaves it
                    // attached twice.
                    editor.TextChanged -= AutoGrow;
                    if ((bool)newValue)
                    {
                        editor.TextChanged += AutoGrow;
                    }
                });

        public bool IsAutoGrow
        {
            get { return (bool)GetValue(IsAutoGrowProperty); }
            set { SetValue(IsAutoGrowProperty, value); }
        }

        /// <summary>
        /// Limit on the number of lines, with a default of 3.
        /// </summary>
        public static readonly BindableProperty MaxLinesProperty
            = BindableProperty.Create(
                nameof(MaxLines),
                typeof(int),
                typeof(BorderlessEditor),
                3);

        public int MaxLines
        {
            get { return (int)GetValue(MaxLinesProperty); }
            set { SetValue(MaxLinesProperty, value); }
        }

        private static void AutoGrow(object sender, TextChangedEventArgs e)
        {
            var editor = sender as BorderlessEditor;
            // Each text change marks the measured size as stale, so the parent lays the editor out
            // again at its new height.
            editor?.InvalidateMeasure();
        }

        public event EventHandler Completed;

        public void Complete()
        {
            // Sender and arguments are both passed as null, so handlers cannot use them.
            Completed?.Invoke(null, null);
        }
    }
}
