/*
 * Loads the list of lockscreen posts for a set of categories and pages more of them in from the
 * remote service. GetPosts first reads through GetAllPosts and then always requests remote page 1
 * with isFirstLoad set. When that remote call returns posts, it replaces Items. Items stays null
 * until some call returns posts. LoadMore appends later remote pages, skipping duplicates. Tapping
 * an item opens the detail page with the current collection, the item's index and the total count.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Collections.Specialized;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Tables;
using TelleRo.Views;

namespace TelleRo.ViewModels
{
    public class LockscreensViewModel : BaseViewModel
    {
        public LockscreensViewModel(INavigation navigation, string categories)
        {
            IsVisible = false;
            IsBusy = true;

            _Categories = categories;
            _Navigation = navigation;
        }

		/// <summary>
		/// TotalRecords is taken from this first call only while Items is still null. After that, a
		/// non-empty remote page overwrites it.
		/// </summary>
		public async Task GetPosts(int perPage)
		{
			try
			{
				_IsLoadingRemote = true;
				var (posts, totalRecords) = await _PostService.GetAllPosts(_Categories, _CurrentPage, perPage);

				if (posts != null && posts.Any())
				{
					var tempPosts = new System.Collections.Generic.List<NewsTable>();
					if (Items == null)
					{
						TotalRecords = totalRecords;
						Items = new ObservableRangeCollection<NewsTable>();
					}

					foreach (var post in posts)
					{
						tempPosts.Add(post);
					}

					Items.AddRange(tempPosts, NotifyCollectionChangedAction.Add);
					// When results already exist, the list is shown before the remote fetch, so
					// the user sees posts while the fetch runs.
					IsBusy = false;
					IsVisible = true;

					await GetRemotePosts(perPage, true);
				}
				else
				{
					await GetRemotePosts(perPage, true);
					IsBusy = false;
					IsVisible = true;
				}
				_IsLoadingRemote = false;
			}
			catch (System.Exception ex)
			{
				IsBusy = false;
				await App.HomePage.DisplayAlert("Error", "Load failed", "OK");
				_IsLoadingRemote = false;
			}
		}

		/// <summary>
		/// GetRemotePosts catches its own errors, so a remote failure never reaches the catch in
		/// GetPosts.
		/// </summary>
		private async Task GetRemotePosts(int perPage, bool isFirstLoad = false)
		{
			try
			{
				_IsLoadingRemote = true;
				var (posts, totalRecords) = await _PostService.GetRemoteAllPosts(_Categories, _CurrentPage, perPage);
				if (posts != null && posts.Any())
				{
					TotalRecords = totalRecords;
					// On the first load the remote page replaces any posts read earlier. If it
					// returns nothing, those posts are kept.
					if (isFirstLoad)
					{
						Items = new ObservableRangeCollection<NewsTable>();
					}

					var tempPosts = new System.Collections.Generic.List<NewsTable>();
					foreach (var post in posts)
					{
						var exist = Items.FirstOrDefault(x => x.NewsId == post.NewsId);
						if (exist == null)
						{
							tempPosts.Add(post);
						}
					}
					Items.AddRange(tempPosts, NotifyCollectionChangedAction.Add);
				}
				_IsLoadingRemote = false;
			}
#pragma warning disable RCS1075 // Avoid empty catch clause that catches System.Exception.
			catch
			{
				_IsLoadingRemote = false;
				// A failed later page is asked for again on the next LoadMore.
				if (!isFirstLoad)
					_CurrentPage--;
				await App.HomePage.DisplayAlert("Error", "Load failed", "OK");
			}
#pragma warning restore RCS1075 // Avoid empty catch clause that catches System.Exception.
		}

		private readonly string _Categories;
		private readonly PostService _PostService = new PostService();
		private Xamarin.Forms.INavigation _Navigation;
		private int _CurrentPage = 1;

		private bool _IsLoadingRemote;

		private bool _IsVisible;
		public bool IsVisible
		{
			get { return _IsVisible; }
			set { SetProperty(ref _IsVisible, value); }
		}

		private ObservableRangeCollection<NewsTable> _Items;
		public ObservableRangeCollection<NewsTable> Items
		{
			get { return _Items; }
			set { SetProperty(ref _Items, value); }
		}

		private int _TotalRecords;
		/// <summary>
		/// Get or set total records
		/// </summary>
		/// <value>total records</value>
		public int TotalRecords
		{
			get { return _TotalRecords; }
			set { SetProperty(ref _TotalRecords, value); }
		}

		private bool _IsLoading;
		public bool IsLoading
		{
			get => _IsLoading;
			set => SetProperty(ref _IsLoading, value);
		}

		private ICommand _LastTappedItemCommand;
		public ICommand LastTappedItemCommand => _LastTappedItemCommand ?? (_LastTappedItemCommand = new Command(obj =>
		{
			var newsTable = obj as NewsTable;
			if (newsTable != null)
			{
				// Passes the shared Items instance and the total, so the detail page can keep
				// paging from the same list.
				int index = _Items.IndexOf(newsTable);
				App.HomePage.Navigation.PushAsync(new LockscreensDetailPage(Items, index, _TotalRecords));
			}
		}));

		private ICommand _LoadMore;
		public ICommand LoadMore => _LoadMore ?? (_LoadMore = new Command(async obj =>
		{
			// Waits in 100 ms steps until any load in progress ends, so the page counter is not
			// advanced during an active fetch.
			while (_IsLoadingRemote)
			{
				await Task.Delay(100);
			}
			IsLoading = true;

			_CurrentPage++;
			await GetRemotePosts(10, false);

			IsLoading = false;
			App.FirebaseAnalytic.TrackEvent(EventName.ARCHIVE, EventKey.LOAD_MORE_POSTS, "LOCKSCREENS");
		}));
	}
}
