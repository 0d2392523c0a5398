/*
 * A horizontal, centred row of Image dots, one per item of ItemsSource. A change to any of its six
 * bindables, or to the contents of an ItemsSource that raises CollectionChanged, calls Draw. Draw
 * grows or shrinks the row to the item count, then sets every dot's size and image.
 */
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace TelleRo.Controls
{
    /// <summary>
    /// The page dots under a carousel: one image per item of ItemsSource, SelectedIndicator for the
    /// item at Position and UnselectedIndicator for the others.
    /// </summary>
    public class CarouselIndicator : StackLayout
    {
        public static readonly BindableProperty IndicatorWidthProperty = Create("IndicatorWidth", typeof(double), 0d);
        public static readonly BindableProperty IndicatorHeightProperty = Create("IndicatorHeight", typeof(double), 0d);
        public static readonly BindableProperty ItemsSourceProperty = Create("ItemsSource", typeof(IEnumerable), null);
        public static readonly BindableProperty PositionProperty = Create("Position", typeof(int), 0);
        public static readonly BindableProperty SelectedIndicatorProperty = Create("SelectedIndicator", typeof(ImageSource), null);
        public static readonly BindableProperty UnselectedIndicatorProperty = Create("UnselectedIndicator", typeof(ImageSource), null);

        /// <summary>
        /// The collection whose CollectionChanged is handled, kept so the handler can be removed
        /// when ItemsSource is replaced.
        /// </summary>
        INotifyCollectionChanged _Observed;

        public CarouselIndicator()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
        }

        public double IndicatorWidth
        {
            get { return (double)GetValue(IndicatorWidthProperty); }
            set { SetValue(IndicatorWidthProperty, value); }
        }

        public double IndicatorHeight
        {
            get { return (double)GetValue(IndicatorHeightProperty); }
            set { SetValue(IndicatorHeightProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int Position
        {
            get { return (int)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public ImageSource SelectedIndicator
        {
            get { return (ImageSource)GetValue(SelectedIndicatorProperty); }
            set { SetValue(SelectedIndicatorProperty, value); }
        }

        public ImageSource UnselectedIndicator
        {
            get { return (ImageSource)GetValue(UnselectedIndicatorProperty); }
            set { SetValue(UnselectedIndicatorProperty, value); }
        }

        static BindableProperty Create(string name, System.Type type, object defaultValue)
        {
            // The name is captured so the shared handler can tell an ItemsSource change from the
            // others. The handler does not run for default values, so nothing is drawn until some
            // property is set.
            return BindableProperty.Create(name, type, typeof(CarouselIndicator), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselIndicator)bindable).OnIndicatorPropertyChanged(name));
        }

        void OnIndicatorPropertyChanged(string name)
        {
            if (name == "ItemsSource")
            {
                // Detaching first means edits to the old collection stop redrawing this indicator.
                if (_Observed != null)
                    _Observed.CollectionChanged -= OnItemsChanged;
                // A source that does not raise CollectionChanged, such as an array, gives null
                // here, so its later edits show only at the next property change.
                _Observed = ItemsSource as INotifyCollectionChanged;
                if (_Observed != null)
                    _Observed.CollectionChanged += OnItemsChanged;
            }
            Draw();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Draw();

        void Draw()
        {
            // Counts by enumerating the source; a null source gives 0 and removes every dot.
            var count = ItemsSource?.Cast<object>().Count() ?? 0;
            // Existing images are reused: with 5 dots and 3 items the last two are removed, and
            // with 3 dots and 5 items two are added.
            while (Children.Count > count)
                Children.RemoveAt(Children.Count - 1);
            while (Children.Count < count)
                Children.Add(new Image());
            for (var i = 0; i < count; i++)
            {
                // Draw adds only Image children, and this cast relies on that.
                var dot = (Image)Children[i];
                dot.WidthRequest = IndicatorWidth;
                dot.HeightRequest = IndicatorHeight;
                // A Position outside 0 to count - 1, for example -1, or 3 with three items, leaves
                // every dot unselected.
                dot.Source = i == Position ? SelectedIndicator : UnselectedIndicator;
            }
        }
    }
}
