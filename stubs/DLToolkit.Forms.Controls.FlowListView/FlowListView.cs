// Stand-in for the DLToolkit.Forms.Controls.FlowListView package, which can't be had here. FlowListView
// is a Forms ListView whose rows (its ItemsSource) each hold FlowColumnCount items of FlowItemsSource,
// built side by side from FlowColumnTemplate; tapping an item runs FlowItemTappedCommand with it. An
// empty source shows one row from FlowEmptyTemplate, FlowIsLoadingInfinite adds a last row from
// FlowLoadingTemplate, and the last row appearing runs FlowLoadingCommand while fewer than
// FlowTotalRecords items are shown. Rows that stay the same when the source changes keep their cells.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        public static readonly BindableProperty FlowColumnCountProperty = Create(nameof(FlowColumnCount), typeof(int), 1);
        public static readonly BindableProperty FlowItemsSourceProperty = Create(nameof(FlowItemsSource), typeof(IEnumerable), null);
        public static readonly BindableProperty FlowColumnTemplateProperty = Create(nameof(FlowColumnTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty FlowEmptyTemplateProperty = Create(nameof(FlowEmptyTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty FlowLoadingTemplateProperty = Create(nameof(FlowLoadingTemplate), typeof(DataTemplate), null);
        public static readonly BindableProperty FlowIsLoadingInfiniteProperty = Create(nameof(FlowIsLoadingInfinite), typeof(bool), false);
        public static readonly BindableProperty FlowIsLoadingInfiniteEnabledProperty = Create(nameof(FlowIsLoadingInfiniteEnabled), typeof(bool), false);
        public static readonly BindableProperty FlowTotalRecordsProperty = Create(nameof(FlowTotalRecords), typeof(int), 0);
        public static readonly BindableProperty FlowLoadingCommandProperty = Create(nameof(FlowLoadingCommand), typeof(ICommand), null);
        public static readonly BindableProperty FlowItemTappedCommandProperty = Create(nameof(FlowItemTappedCommand), typeof(ICommand), null);
        public static readonly BindableProperty FlowColumnSeparatorWidthProperty = Create(nameof(FlowColumnSeparatorWidth), typeof(double), 0d);
        public static readonly BindableProperty FlowColumnSeparatorVisibilityProperty = Create(nameof(FlowColumnSeparatorVisibility), typeof(bool), false);
        public static readonly BindableProperty FlowColumnSeparatorColorProperty = Create(nameof(FlowColumnSeparatorColor), typeof(Color), Color.Default);

        static readonly object EmptyRow = new object();
        static readonly object LoadingRow = new object();

        INotifyCollectionChanged _Observed;
        readonly ObservableCollection<object> _Rows = new ObservableCollection<object>();

        public FlowListView() : this(ListViewCachingStrategy.RetainElement)
        {
        }

        public FlowListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
            SelectionMode = ListViewSelectionMode.None;
            ItemTemplate = new RowTemplateSelector(this);
            ItemAppearing += OnItemAppearing;
            Rebuild();
        }

        /// <summary>
        /// The real package registers its platform parts here; this one has none.
        /// </summary>
        public static void Init()
        {
        }

        public int FlowColumnCount { get => (int)GetValue(FlowColumnCountProperty); set => SetValue(FlowColumnCountProperty, value); }
        public IEnumerable FlowItemsSource { get => (IEnumerable)GetValue(FlowItemsSourceProperty); set => SetValue(FlowItemsSourceProperty, value); }
        public DataTemplate FlowColumnTemplate { get => (DataTemplate)GetValue(FlowColumnTemplateProperty); set => SetValue(FlowColumnTemplateProperty, value); }
        public DataTemplate FlowEmptyTemplate { get => (DataTemplate)GetValue(FlowEmptyTemplateProperty); set => SetValue(FlowEmptyTemplateProperty, value); }
        public DataTemplate FlowLoadingTemplate { get => (DataTemplate)GetValue(FlowLoadingTemplateProperty); set => SetValue(FlowLoadingTemplateProperty, value); }
        public bool FlowIsLoadingInfinite { get => (bool)GetValue(FlowIsLoadingInfiniteProperty); set => SetValue(FlowIsLoadingInfiniteProperty, value); }
        public bool FlowIsLoadingInfiniteEnabled { get => (bool)GetValue(FlowIsLoadingInfiniteEnabledProperty); set => SetValue(FlowIsLoadingInfiniteEnabledProperty, value); }
        public int FlowTotalRecords { get => (int)GetValue(FlowTotalRecordsProperty); set => SetValue(FlowTotalRecordsProperty, value); }
        public ICommand FlowLoadingCommand { get => (ICommand)GetValue(FlowLoadingCommandProperty); set => SetValue(FlowLoadingCommandProperty, value); }
        public ICommand FlowItemTappedCommand { get => (ICommand)GetValue(FlowItemTappedCommandProperty); set => SetValue(FlowItemTappedCommandProperty, value); }
        public double FlowColumnSeparatorWidth { get => (double)GetValue(FlowColumnSeparatorWidthProperty); set => SetValue(FlowColumnSeparatorWidthProperty, value); }
        public bool FlowColumnSeparatorVisibility { get => (bool)GetValue(FlowColumnSeparatorVisibilityProperty); set => SetValue(FlowColumnSeparatorVisibilityProperty, value); }
        public Color FlowColumnSeparatorColor { get => (Color)GetValue(FlowColumnSeparatorColorProperty); set => SetValue(FlowColumnSeparatorColorProperty, value); }

        static BindableProperty Create(string name, System.Type type, object defaultValue)
        {
            return BindableProperty.Create(name, type, typeof(FlowListView), defaultValue,
                propertyChanged: (bindable, oldValue, newValue) => ((FlowListView)bindable).OnFlowPropertyChanged(name));
        }

        void OnFlowPropertyChanged(string name)
        {
            if (name == nameof(FlowItemsSource))
            {
                if (_Observed != null)
                    _Observed.CollectionChanged -= OnFlowItemsChanged;
                _Observed = FlowItemsSource as INotifyCollectionChanged;
                if (_Observed != null)
                    _Observed.CollectionChanged += OnFlowItemsChanged;
            }
            if (name == nameof(FlowItemsSource) || name == nameof(FlowColumnCount) || name == nameof(FlowIsLoadingInfinite)
                || name == nameof(FlowEmptyTemplate) || name == nameof(FlowLoadingTemplate) || name == nameof(FlowColumnTemplate))
                Rebuild();
        }

        void OnFlowItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        List<object> Items() => FlowItemsSource?.Cast<object>().ToList() ?? new List<object>();

        void Rebuild()
        {
            var items = Items();
            var columns = System.Math.Max(1, FlowColumnCount);
            var rows = new List<object>();
            for (var i = 0; i < items.Count; i += columns)
                rows.Add(items.Skip(i).Take(columns).ToList());
            if (items.Count == 0 && FlowEmptyTemplate != null)
                rows.Add(EmptyRow);
            if (FlowIsLoadingInfinite && FlowLoadingTemplate != null)
                rows.Add(LoadingRow);
            // Rows that stay the same keep their cells (a cell on the screen appears once); the others are replaced.
            for (var i = 0; i < rows.Count; i++)
                if (i >= _Rows.Count)
                    _Rows.Add(rows[i]);
                else if (!SameRow(_Rows[i], rows[i]))
                    _Rows[i] = rows[i];
            while (_Rows.Count > rows.Count)
                _Rows.RemoveAt(_Rows.Count - 1);
            if (ItemsSource != _Rows)
                ItemsSource = _Rows;
        }

        static bool SameRow(object a, object b) =>
            a == b || (a is List<object> x && b is List<object> y && x.SequenceEqual(y));

        void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            var rows = ItemsSource as IList;
            if (rows == null || rows.Count == 0 || e.Item != rows[rows.Count - 1])
                return;
            if (FlowIsLoadingInfiniteEnabled && !FlowIsLoadingInfinite && Items().Count < FlowTotalRecords
                && FlowLoadingCommand != null && FlowLoadingCommand.CanExecute(null))
                FlowLoadingCommand.Execute(null);
        }

        internal View BuildRow(IList<object> items)
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = FlowColumnSeparatorVisibility ? FlowColumnSeparatorWidth : 0,
                BackgroundColor = FlowColumnSeparatorColor,
            };
            for (var column = 0; column < FlowColumnCount; column++)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            for (var column = 0; column < items.Count; column++)
            {
                var item = items[column];
                var template = FlowColumnTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : FlowColumnTemplate;
                var content = template.CreateContent();
                var view = content as View ?? ((ViewCell)content).View;
                view.BindingContext = item;
                // A tap here only runs FlowItemTappedCommand, whereas the package also raises its
                // FlowItemTapped event and sets FlowLastTappedItem, which this stub does not have.
                var tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) =>
                {
                    if (FlowItemTappedCommand != null && FlowItemTappedCommand.CanExecute(item))
                        FlowItemTappedCommand.Execute(item);
                };
                view.GestureRecognizers.Add(tap);
                grid.Children.Add(view, column, 0);
            }
            return grid;
        }

        sealed class RowTemplateSelector : DataTemplateSelector
        {
            readonly FlowListView _List;
            readonly DataTemplate _Row;

            public RowTemplateSelector(FlowListView list)
            {
                _List = list;
                _Row = new DataTemplate(() => new FlowListViewInternalCell(list));
            }

            protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
            {
                if (item == EmptyRow)
                    return _List.FlowEmptyTemplate;
                if (item == LoadingRow)
                    return _List.FlowLoadingTemplate;
                return _Row;
            }
        }
    }

    /// <summary>
    /// The cell of one FlowListView row: a grid with one column per item.
    /// </summary>
    public class FlowListViewInternalCell : ViewCell
    {
        readonly FlowListView _List;

        internal FlowListViewInternalCell(FlowListView list)
        {
            _List = list;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is IList<object> items)
                View = _List.BuildRow(items);
        }
    }
}
