// Stand-in for the CarouselView.FormsPlugin package, which can't be had here. CarouselViewControl shows
// the item of ItemsSource at Position, built from ItemTemplate with the item as its binding context,
// and builds it again when Position or the items change; the device's swipe moves Position by one.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    public enum CarouselViewOrientation
    {
        Horizontal,
    }

    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = Create(nameof(ItemsSource), typeof(IEnumerable), null);
        public static readonly BindableProperty ItemTemplateProperty = Create(nameof(ItemTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty PositionProperty = Create(nameof(Position), typeof(int), 0, BindingMode.TwoWay);
        /// <summary>
        /// Orientation, AnimateTransition and IsSwipeEnabled are stored but change nothing in this
        /// stub, where the package uses them to lay out, animate and swipe its pages.
        /// </summary>
        public static readonly BindableProperty OrientationProperty = Create(nameof(Orientation), typeof(CarouselViewOrientation), CarouselViewOrientation.Horizontal);
        public static readonly BindableProperty AnimateTransitionProperty = Create(nameof(AnimateTransition), typeof(bool), true);
        public static readonly BindableProperty IsSwipeEnabledProperty = Create(nameof(IsSwipeEnabled), typeof(bool), true);

        INotifyCollectionChanged _Observed;

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public CarouselViewOrientation Orientation { get => (CarouselViewOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public bool AnimateTransition { get => (bool)GetValue(AnimateTransitionProperty); set => SetValue(AnimateTransitionProperty, value); }
        public bool IsSwipeEnabled { get => (bool)GetValue(IsSwipeEnabledProperty); set => SetValue(IsSwipeEnabledProperty, value); }

        static BindableProperty Create(string name, System.Type type, object defaultValue, BindingMode mode = BindingMode.OneWay)
        {
            return BindableProperty.Create(name, type, typeof(CarouselViewControl), defaultValue, mode,
                propertyChanged: (bindable, oldValue, newValue) => ((CarouselViewControl)bindable).OnCarouselPropertyChanged(name));
        }

        void OnCarouselPropertyChanged(string name)
        {
            if (name == nameof(ItemsSource))
            {
                if (_Observed != null)
                    _Observed.CollectionChanged -= OnItemsChanged;
                _Observed = ItemsSource as INotifyCollectionChanged;
                if (_Observed != null)
                    _Observed.CollectionChanged += OnItemsChanged;
            }
            if (name == nameof(ItemsSource) || name == nameof(ItemTemplate) || name == nameof(Position))
                Show();
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Show();

        void Show()
        {
            var items = ItemsSource?.Cast<object>().ToList();
            if (items == null || ItemTemplate == null || Position < 0 || Position >= items.Count)
            {
                Content = null;
                return;
            }
            var item = items[Position];
            if (Content != null && Content.BindingContext == item)
                return;
            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            var view = (View)template.CreateContent();
            view.BindingContext = item;
            Content = view;
        }
    }
}
