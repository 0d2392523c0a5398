/*
 * Shows lockscreen posts one at a time around a current position and lets the user page through
 * them and save the current image. It starts either from a list handed in by the caller or by
 * fetching a single post by id. OnNext steps forward until the last item, then fetches the next
 * remote page through LoadMore and GetRemotePosts. The _IsLoadingRemote flag keeps a new page
 * fetch from starting while another load is running. Setting CurrentPosition updates the Prev/Next
 * button visibility and reports the page view to analytics.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Specialized;
using System.Windows.Input;
using Xamarin.Forms;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Tables;
using TelleRo.NativeFeatures;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Acr.UserDialogs;

namespace TelleRo.ViewModels
{
	public class LockscreensDetailViewModel : BaseViewModel
	{
		/// <summary>
		/// A postId of 0 means the caller's list is used as it is. Any other id clears Items and
		/// fetches that one post, and IsEnabled stays false until the fetch ends. The Prev/Next
		/// flags stay at their default of true until CurrentPosition is first set.
		/// </summary>
		public LockscreensDetailViewModel(Xamarin.Forms.Page page, ObservableRangeCollection<NewsTable> items, int totalPosts, int postId = 0)
		{
			if (postId == 0)
			{
				_TotalPosts = totalPosts;
				IsEnabled = true;
				_Page = page;
				Items.AddRange(items, NotifyCollectionChangedAction.Add);
			}
			else
			{
				_Page = page;
				LoadPost(postId);
			}
		}

		/// <summary>
		/// When the post exists, the list holds only that post and the position is set to 0. With a
		/// single item, both the Prev and Next buttons are then hidden. On an exception the busy
		/// flags are cleared but IsEnabled is left unchanged.
		/// </summary>
		private async Task LoadPost(int postId)
		{
			try
			{
				Items.Clear();
				IsBusy = true;
				_IsLoadingRemote = true;

				var post = await _PostService.GetPost(postId);
				if (post != null)
				{
					var newsTable = _PostService.ToNewsTable(post, null);
					Items.Add(newsTable);
					CurrentPosition = 0;
				}

				IsBusy = false;
				_IsLoadingRemote = false;
				IsEnabled = true;
			}
			catch (Exception)
			{
				IsBusy = false;
				_IsLoadingRemote = false;
			}
		}

		/// <summary>
		/// Posts whose NewsId is already in Items are dropped before the append. If posts were
		/// added, the position moves one step, onto the first new post, because OnNext only calls
		/// this from the last item.
		/// </summary>
		private async Task GetRemotePosts(int perPage, bool isFirstLoad = false)
		{
			_IsLoadingRemote = true;
			try
			{
				var tempItems = new System.Collections.Generic.List<NewsTable>();

				var (posts, totalRecords) = await _PostService.GetRemoteAllPosts(Constants.LockScreensCategories, _CurrentPage, perPage);
				if (posts != null && posts.Any())
				{
					TotalRecords = totalRecords;
					if (isFirstLoad)
					{
						Items = new ObservableRangeCollection<NewsTable>();
					}

					foreach(NewsTable post in posts)
					{
						var exist = Items.FirstOrDefault(x => x.NewsId == post.NewsId);
						if (exist == null)
						{
							tempItems.Add(post);
						}
					}

					Items.AddRange(tempItems, NotifyCollectionChangedAction.Add);
					// This steps onto the next item only when the page added posts; an empty page,
					// or one of posts already listed, leaves the position unchanged.
					if (tempItems.Any())
						CurrentPosition++;
				}
			}
			catch (Exception ex)
			{
				// The page number goes back down so the same page is requested again on the next
				// LoadMore.
				_CurrentPage--;
				await _Page.DisplayAlert("Oops", "No more lockscreens available", "Ok");
				IsBusy = false;
				IsEnabled = true;
			}

			_IsLoadingRemote = false;
		}

		/// <summary>
		/// Polls every 100 ms until any load in progress ends, then advances the page before
		/// fetching. Built from a caller's list, _CurrentPage starts at 1, so the first LoadMore
		/// requests page 2.
		/// </summary>
		private async Task LoadMore()
		{
			IsBusy = true;

			while (_IsLoadingRemote)
			{
				await Task.Delay(100);
			}

			IsEnabled = false;

			_CurrentPage++;
			await GetRemotePosts(10);

			IsEnabled = true;
			IsBusy = false;
		}

		private async Task SaveImage()
		{
			try
			{
				// Asks for storage access only if it is not already granted, and stops with a
				// message if it is still refused.
				var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
				if (status != PermissionStatus.Granted)
				{
					await UserDialogs.Instance.AlertAsync("Need your permission to access storage");
					var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Storage);
					status = results[Permission.Storage];
				}

				if (status != PermissionStatus.Granted)
				{
					await UserDialogs.Instance.AlertAsync("Need your permission to access storage");
					return;
				}

				// When the current item has no AppContent, nothing is saved and no message is
				// shown.
				if (!string.IsNullOrEmpty(Items[CurrentPosition].AppContent))
				{
					UserDialogs.Instance.ShowLoading("Please Wait...");
					var result = await DependencyService.Get<IPicture>().SavePictureToDisk(Items[CurrentPosition].AppContent, Items[CurrentPosition].Title);
					UserDialogs.Instance.HideLoading();
					if (result)
					{
						await _Page.DisplayAlert("Download Image", "Success.", "Ok");
						App.FirebaseAnalytic.TrackEvent(EventName.LOCKSCREEN, EventKey.DOWNLOAD_SUCCESS, _Items[_CurrentPosition].Link.ToAnalyticLink());
					}
					else
					{
						App.FirebaseAnalytic.TrackEvent(EventName.LOCKSCREEN, EventKey.DOWNLOAD_FAILED, _Items[_CurrentPosition].Link.ToAnalyticLink());
						await _Page.DisplayAlert("Error", "Save failed", "Ok");
					}
				}
			}
			catch (Exception ex)
			{
				UserDialogs.Instance.HideLoading();
				await _Page.DisplayAlert("Error", "Save failed", "Ok");
			}
		}

		private readonly Xamarin.Forms.Page _Page;
		private bool _IsLoadingRemote;
		private int _TotalPosts;
		private readonly PostService _PostService = new PostService();
		private int _CurrentPage = 1;
		private ObservableRangeCollection<NewsTable> _Items = new ObservableRangeCollection<NewsTable>();
		/// <summary>
		/// Last link sent to page tracking, so a repeated position does not report the same page
		/// twice.
		/// </summary>
		private string linkToSend;

		private bool _IsNextVisible = true;
		public bool IsNextVisible
		{
			get { return _IsNextVisible; }
			set { SetProperty(ref _IsNextVisible, value); }
		}

		private bool _IsPrevVisible = true;
		public bool IsPrevVisible
		{
			get { return _IsPrevVisible; }
			set { SetProperty(ref _IsPrevVisible, value); }
		}

		private bool _IsEnabled;
		public bool IsEnabled
		{
			get { return _IsEnabled; }
			set { SetProperty(ref _IsEnabled, value); }
		}

		public ObservableRangeCollection<NewsTable> Items
		{
			get { return _Items; }
			set { SetProperty(ref _Items, value); }
		}

		private int _CurrentPosition;
		public int CurrentPosition
		{
			get { return _CurrentPosition; }
			set
			{
				SetProperty(ref _CurrentPosition, value);

				// With 3 items, position 0 hides Prev and shows Next, position 1 shows both, and
				// position 2 hides Next.
				if (_CurrentPosition == 0)
				{
					IsPrevVisible = false;
					if (_CurrentPosition == _Items.Count - 1)
					{
						IsNextVisible = false;
					}
					else
					{
						IsNextVisible = true;
					}
				}
				else
				{
					IsPrevVisible = true;
					if (_CurrentPosition == _Items.Count - 1)
					{
						IsNextVisible = false;
					}
					else
					{
						IsNextVisible = true;
					}
				}

				if (Items.Any())
				{
					string newLink = Items[value].AppContent.ToAnalyticLink();
					if (string.IsNullOrWhiteSpace(linkToSend) || !newLink.Equals(linkToSend, StringComparison.Ordinal))
					{
						linkToSend = newLink;
						App.FirebaseAnalytic.TrackPage("LOCKSCREEN - " + linkToSend);
					}
				}
			}
		}

		private int _TotalRecords;
		public int TotalRecords
		{
			get { return _TotalRecords; }
			set { SetProperty(ref _TotalRecords, value); }
		}

		private ICommand _OnNext;
		public ICommand OnNext => _OnNext ??
			(_OnNext = new Command(async obj =>
			{
				// With an empty list, Count − 1 is −1 and position 0 matches neither branch, so
				// the command does nothing.
				if (CurrentPosition < _Items.Count - 1)
				{
					CurrentPosition++;
				}
				else if (CurrentPosition == _Items.Count - 1)
				{
					try
					{
						await LoadMore();
						App.FirebaseAnalytic.TrackEvent(EventName.ARCHIVE, EventKey.LOAD_MORE_POSTS, "LOCKSCREENS");
					}
					catch (Exception ex)
					{

					}
				}
			}));

		private ICommand _OnPrev;
		public ICommand OnPrev => _OnPrev ?? (_OnPrev = new Command(obj =>
		{
			if (CurrentPosition > 0)
			{
				CurrentPosition--;
			}
		}));

		private ICommand _DownloadCommand;
		public ICommand DownloadCommand => _DownloadCommand ??
			(_DownloadCommand = new Command(async obj =>
			{
				// ElementAtOrDefault with ?. sends a null link when the position has no item. The
				// buttons stay disabled until the save finishes.
				App.FirebaseAnalytic.TrackEvent(EventName.LOCKSCREEN, EventKey.DOWNLOAD_BUTTON_CLICK, _Items.ElementAtOrDefault(_CurrentPosition)?.Link.ToAnalyticLink());
				IsBusy = true;
				IsEnabled = false;
				await SaveImage();
				IsEnabled = true;
				IsBusy = false;
			}));
	}
}
