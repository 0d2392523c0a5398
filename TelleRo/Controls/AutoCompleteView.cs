/*
 * An entry stacked over a hidden ListView of suggestions. Typing copies the entry's text into Text
 * and shows the Suggestions whose ToString contains it, ignoring case. Tapping a row copies that
 * row's text into Text and hides the list. Setting Text from outside writes it into the entry
 * without opening the list, using the _Showing flag. Most of the other bindables only pass their
 * values on to the entry or the list.
 */
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace TelleRo.Controls
{
    /// <summary>
    /// An entry with a list of suggestions under it. Typing shows the Suggestions whose text contains
    /// the typed text; choosing one puts its text in Text and hides the list.
    /// </summary>
    public class AutoCompleteView : ContentView
    {
        /// <summary>
        /// Two-way, so a binding on Text gets the typed text back; the change handler keeps the
        /// entry in step when Text is set from outside.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(AutoCompleteView), null, BindingMode.TwoWay,
            propertyChanged: (bindable, oldValue, newValue) => ((AutoCompleteView)bindable).ShowText((string)newValue));
        /// <summary>
        /// Read only when filtering runs, so replacing it does not refresh a list that is already
        /// shown.
        /// </summary>
        public static readonly BindableProperty SuggestionsProperty = BindableProperty.Create("Suggestions", typeof(IEnumerable), typeof(AutoCompleteView), null);
        public static readonly BindableProperty ShowSearchButtonProperty = BindableProperty.Create("ShowSearchButton", typeof(bool), typeof(AutoCompleteView), false);
        public static readonly BindableProperty PlaceholderProperty = Forward("Placeholder", typeof(string), null, (view, value) => view._Entry.Placeholder = (string)value);
        public static readonly BindableProperty PlaceholderColorProperty = Forward("PlaceholderColor", typeof(Color), Color.White, (view, value) => view._Entry.PlaceholderColor = (Color)value);
        public static readonly BindableProperty TextColorProperty = Forward("TextColor", typeof(Color), Color.White, (view, value) => view._Entry.TextColor = (Color)value);
        public static readonly BindableProperty SearchBorderColorProperty = Forward("SearchBorderColor", typeof(Color), Color.White, (view, value) => view._Entry.BorderColor = (Color)value);
        public static readonly BindableProperty TextHorizontalOptionsProperty = Forward("TextHorizontalOptions", typeof(LayoutOptions), LayoutOptions.Fill, (view, value) => view._Entry.HorizontalOptions = (LayoutOptions)value);
        public static readonly BindableProperty HorizontalTextAlignmentProperty = Forward("HorizontalTextAlignment", typeof(TextAlignment), TextAlignment.Center, (view, value) => view._Entry.HorizontalTextAlignment = (TextAlignment)value);
        public static readonly BindableProperty SuggestionBackgroundColorProperty = Forward("SuggestionBackgroundColor", typeof(Color), Color.Default, (view, value) => view._List.BackgroundColor = (Color)value);
        public static readonly BindableProperty SuggestionItemDataTemplateProperty = Forward("SuggestionItemDataTemplate", typeof(DataTemplate), null, (view, value) => view._List.ItemTemplate = (DataTemplate)value);

        /// <summary>
        /// The field the user types into; it also takes SearchBorderColor as its BorderColor.
        /// </summary>
        readonly ExtEntry _Entry = new ExtEntry();
        readonly ListView _List = new ListView { IsVisible = false };
        bool _IsSuggestionsVisible;
        /// <summary>
        /// True only while ShowText writes into the entry, so the TextChanged handler can tell that
        /// write from typing.
        /// </summary>
        bool _Showing;

        public AutoCompleteView()
        {
            _Entry.TextChanged += (sender, e) =>
            {
                // Without this return, setting Text from a binding would open suggestions for it
                // and then set Text again.
                if (_Showing)
                    return;
                // Text's change handler then calls ShowText, which returns at once because the
                // entry already holds this text.
                Text = e.NewTextValue;
                Suggest(e.NewTextValue);
            };
            _List.ItemTapped += (sender, e) =>
            {
                // Clearing the selection leaves no row highlighted after the tap.
                _List.SelectedItem = null;
                // A null item gives null Text. ShowText writes the text into the entry while
                // _Showing is set, so the entry's TextChanged does not reopen the list, and
                // Suggest(null) then empties and hides it.
                Text = e.Item?.ToString();
                Suggest(null);
            };
            Content = new StackLayout { Spacing = 0, Children = { _Entry, _List } };
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable Suggestions
        {
            get { return (IEnumerable)GetValue(SuggestionsProperty); }
            set { SetValue(SuggestionsProperty, value); }
        }

        /// <summary>
        /// No search button is shown; the suggestions follow the typing.
        /// </summary>
        public bool ShowSearchButton
        {
            get { return (bool)GetValue(ShowSearchButtonProperty); }
            set { SetValue(ShowSearchButtonProperty, value); }
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set { SetValue(PlaceholderProperty, value); }
        }

        public Color PlaceholderColor
        {
            get { return (Color)GetValue(PlaceholderColorProperty); }
            set { SetValue(PlaceholderColorProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public Color SearchBorderColor
        {
            get { return (Color)GetValue(SearchBorderColorProperty); }
            set { SetValue(SearchBorderColorProperty, value); }
        }

        public LayoutOptions TextHorizontalOptions
        {
            get { return (LayoutOptions)GetValue(TextHorizontalOptionsProperty); }
            set { SetValue(TextHorizontalOptionsProperty, value); }
        }

        public TextAlignment HorizontalTextAlignment
        {
            get { return (TextAlignment)GetValue(HorizontalTextAlignmentProperty); }
            set { SetValue(HorizontalTextAlignmentProperty, value); }
        }

        public Color SuggestionBackgroundColor
        {
            get { return (Color)GetValue(SuggestionBackgroundColorProperty); }
            set { SetValue(SuggestionBackgroundColorProperty, value); }
        }

        public DataTemplate SuggestionItemDataTemplate
        {
            get { return (DataTemplate)GetValue(SuggestionItemDataTemplateProperty); }
            set { SetValue(SuggestionItemDataTemplateProperty, value); }
        }

        /// <summary>
        /// True while the suggestion list is open over the views below it.
        /// </summary>
        public bool IsSuggestionsVisible
        {
            get { return _IsSuggestionsVisible; }
            private set
            {
                _IsSuggestionsVisible = value;
                _List.IsVisible = value;
                // With no argument, OnPropertyChanged uses this property's name; it is raised on
                // every set, even when the value stays the same.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A bindable whose value is handed to the inner entry or list; its default is theirs.
        /// </summary>
        static BindableProperty Forward(string name, Type type, object defaultValue, Action<AutoCompleteView, object> apply)
        {
            return BindableProperty.Create(name, type, typeof(AutoCompleteView), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => apply((AutoCompleteView)bindable, newValue));
        }

        void ShowText(string text)
        {
            // Equal texts need no write, for example after typing, when Text was just copied from
            // the entry.
            if (_Entry.Text == text)
                return;
            _Showing = true;
            // The entry raises TextChanged while this assignment runs, which is why _Showing is
            // set around it.
            _Entry.Text = text;
            _Showing = false;
        }

        void Suggest(string typed)
        {
            // Null or empty typed text, or null Suggestions, gives no matches. Example: with
            // Suggestions {"Paris", "Lyon", null} and "AR" typed, "Paris" has "ar" at index 1 and
            // matches, "Lyon" gives -1, and the null item gives a null index, which fails >= 0, so
            // it is skipped.
            var matches = string.IsNullOrEmpty(typed) || Suggestions == null
                ? new object[0]
                : Suggestions.Cast<object>().Where(x => x?.ToString().IndexOf(typed, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
            _List.ItemsSource = matches;
            // The list opens only when there is at least one match, so typing "zz" in that example
            // hides it.
            IsSuggestionsVisible = matches.Length > 0;
        }
    }
}
