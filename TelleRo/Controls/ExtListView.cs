/*
 * ListView for incremental loading: when the last row of an IList ItemsSource appears, it runs
 * LoadMoreCommand if that command allows it. SelectionEnabled and IsScrollbarVisible both default
 * to true and are only stored here.
 */
using System.Collections;
using System.Windows.Input;
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class ExtListView : ListView
    {
		public static readonly BindableProperty SelectionEnabledProperty = BindableProperty.Create("SelectionEnabled", typeof(bool), typeof(ExtListView), true);
        public bool SelectionEnabled
        {
            get { return (bool)GetValue(SelectionEnabledProperty); }
            set { SetValue(SelectionEnabledProperty, value); }
        }
        
		public static readonly BindableProperty IsScrollbarVisibleProperty = BindableProperty.Create("IsScrollbarVisible", typeof(bool), typeof(ExtListView), true);
        public bool IsScrollbarVisible
        {
            get { return (bool)GetValue(IsScrollbarVisibleProperty); }
            set { SetValue(IsScrollbarVisibleProperty, value); }
        }

        public ExtListView(ListViewCachingStrategy cachingStrategy) :
            base(cachingStrategy)
        {
            ItemAppearing += OnItemAppearing;
        }

        /// <summary>
        /// Without an argument the list uses RecycleElement caching, and both constructors hook the
        /// same ItemAppearing handler.
        /// </summary>
        public ExtListView() :
            base(ListViewCachingStrategy.RecycleElement)
        {
            ItemAppearing += OnItemAppearing;
        }

        void OnItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // A non-IList source, such as a plain IEnumerable, gives null here, so loading never
            // triggers.
            var items = ItemsSource as IList;
            // Fires only for the row that is the same object as the last element and only with at
            // least two items; e.g. with 20 items, only items[19] appearing runs the command.
            if (items != null && e.Item == items[items.Count - 1] && items.Count > 1 && LoadMoreCommand != null && LoadMoreCommand.CanExecute(null))
			{
                LoadMoreCommand.Execute(null);
            }
        }

		public static readonly BindableProperty LoadMoreCommandProperty = BindableProperty.Create("LoadMoreCommand", typeof(ICommand), typeof(ExtListView), null);
        public ICommand LoadMoreCommand
        {
            get { return (ICommand)GetValue(LoadMoreCommandProperty); }
            set { SetValue(LoadMoreCommandProperty, value); }
        }
    }
}
