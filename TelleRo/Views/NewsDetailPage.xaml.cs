/*
 * Shows one article: a header image with a category badge, a web view of the body, and like,
 * comment, follow and author actions. The constructor builds the header and reads the like and
 * follow state from the app-wide lists. OnAppearing loads the post, from local storage first and
 * by id if it is absent, binds a fresh view model, and wires the tap handlers and popup messages.
 * It also captures a blurred screenshot that is shown behind the follow popups. OnDisappearing
 * removes every handler and subscription that OnAppearing added, and like changes update
 * App.Current.LikedPostVotes as well as this page's flag and icon.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Specialized;
using Xamarin.Forms;
using Acr.UserDialogs;
using SlideOverKit;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

using TelleRo.Services;
using TelleRo.NativeFeatures;
using TelleRo.Controls;
using TelleRo.ViewModels;
using TelleRo.Models;
using TelleRo.Helpers;
using TelleRo.Tables;

namespace TelleRo.Views
{
	public partial class NewsDetailPage : MenuContainerPage
	{
		private NewsDetailViewModel _NewsDetailViewModel;
		private FollowPopup _FollowPopup;
		private UnfollowPopup _UnfollowPopup;
		private NewsTable _News;
		private ObservableRangeCollection<NewsTable> _NewsByAuthor;
		private IProgressDialog _Loading;

		private readonly int _PostId;
		/// <summary>
		/// This value is readonly and set to 1 in the constructor, so author queries always request
		/// the first page.
		/// </summary>
		private readonly int _CurrentPage;
		private readonly DetailSideMenu _SlideMenu;
		private readonly UserService _UserService;
		private readonly PostService _PostService;
		private readonly TapGestureRecognizer _LikeTap;
		private readonly TapGestureRecognizer _CommentTap;
		private readonly TapGestureRecognizer _FollowTap;
		private readonly TapGestureRecognizer _AuthorNameTap;

		private bool _IsFollowing;
		private bool _IsLiked;
		private bool _IsTheWorks;

		private int _AuthorId;
		private int _CategoryId;

		/// <summary>
		/// Id of the current user's vote on this post, needed to delete the like; it is set from
		/// the stored votes or from a new like.
		/// </summary>
		public long VoteId;

		/// <summary>
		/// postId is nonzero when the page is opened for a post id, which changes back navigation
		/// and the reported page-view source; categoryId 0 means unknown, and OnAppearing then
		/// derives it from the post's categories.
		/// </summary>
		public NewsDetailPage(NewsTable news, bool isTheWorks = false, int postId = 0, int categoryId = 0)
		{
			// Created here but not shown; OnLikeTapped shows it, then disposes and nulls it, and
			// builds a new one on later taps.
			_Loading = UserDialogs.Instance.Loading("Loading...", null, null, false);
			_CurrentPage = 1;
			_UserService = new UserService();
			_PostService = new PostService();
			_LikeTap = new TapGestureRecognizer();
			_CommentTap = new TapGestureRecognizer();
			_FollowTap = new TapGestureRecognizer();
			_AuthorNameTap = new TapGestureRecognizer();
			_PostId = postId;

			App.ResetPushNotification();

			_SlideMenu = new DetailSideMenu(this);
			SlideMenu = _SlideMenu;

			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);
			// A null news becomes an empty NewsTable so the checks below and OnAppearing can read
			// its NewsId.
			_News = news ?? new NewsTable();
			_CategoryId = categoryId;
			_IsTheWorks = isTheWorks;
			BackgroundColor = Color.FromHex("#232323");

			// Both checks read page controls and _News, so they must come after
			// InitializeComponent and the assignments above.
			CheckLikedPost();
			CheckStateFollow();

			NavBar.ShowMenu = ShowMenu;
			NavBar.BackPressed = async () =>
			{
				// A page opened with a post id does not pop; it replaces the whole main page with
				// a new navigation stack rooted at the home page.
				if (_PostId == 0)
				{
					await Navigation.PopToRootAsync();
				}
				else
				{
					App.Current.MainPage = new NavigationPage(App.HomePage)
					{
						BarTextColor = Color.White
					};
				}
			};

			authorName.GestureRecognizers.Add(_AuthorNameTap);
			commentIcon.GestureRecognizers.Add(_CommentTap);
			commentBottom.GestureRecognizers.Add(_CommentTap);
			likeIcon.GestureRecognizers.Add(_LikeTap);
			followIcon.GestureRecognizers.Add(_FollowTap);

			var headerImage = new CachedImage()
			{
				Aspect = Aspect.Fill,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				DownsampleToViewSize = true
			};

			// These bindings resolve against the view model that OnAppearing sets as
			// BindingContext.
			headerImage.SetBinding(CachedImage.SourceProperty, "ImageUrl");
			headerImage.SetBinding(IsVisibleProperty, "IsHeaderVisible");
			// Scales the image to the screen width while keeping its aspect ratio: an 800 by 400
			// image on a 400-wide screen gets a height of 400 / 800 * 400 = 200. The handler
			// writes to the view model, which OnAppearing creates.
			headerImage.Success += (sender, e) =>
			{
				var width = e.ImageInformation.OriginalWidth;
				var height = e.ImageInformation.OriginalHeight;
				var screenWidth = App.Current.MainPage.Width;

				headerImage.WidthRequest = screenWidth;
				headerImage.HeightRequest = screenWidth / width * height;
				_NewsDetailViewModel.ImageHeight = headerImage.HeightRequest;
			};

			var categoryNameLayout = new StackLayout
			{
				Padding = 5
			};

			categoryNameLayout.SetBinding(BackgroundColorProperty, "TextColor");

			var categoryName = new ExtLabel
			{
				TextColor = Color.White,
				FontSize = 14,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			categoryName.SetBinding(Label.TextProperty, "CategoryName");
			categoryNameLayout.Children.Add(categoryName);

			headerLayout.Children.Add(headerImage,
				Constraint.Constant(0),
				Constraint.Constant(0),
				Constraint.RelativeToParent(parent => parent.Width),
				Constraint.RelativeToParent(parent => parent.Height));
			// The badge is centred by subtracting half its measured width from half the parent
			// width, and its top sits 15 units above the header image's bottom edge so that it
			// overlaps the image.
			headerLayout.Children.Add(categoryNameLayout,
				Constraint.RelativeToParent(parent =>
				{
					return (parent.Width / 2) - (categoryNameLayout.Measure(parent.Width, parent.Height).Request.Width / 2);
				}), Constraint.RelativeToView(headerImage, (parent, view) =>
				{
					return (headerImage.Y + headerImage.Height) - 15;
				}));
		}

		private void OnWebViewNavigating(object sender, WebNavigatingEventArgs e)
		{
			// Only URLs whose text begins with https, matched case-sensitively, leave the web
			// view. They open in the system launcher, and the cancel in finally runs even if
			// OpenAsync throws synchronously. Other URLs load in the web view.
			if (e.Url.StartsWith("https", StringComparison.Ordinal))
			{
				try
				{
					Launcher.OpenAsync(new Uri(e.Url));
				}
				finally
				{
					e.Cancel = true;
				}
			}
		}

		/// <summary>
		/// Guests get only an alert and an analytics event. For logged-in users the content and nav
		/// bar are hidden and the blurred screenshot is shown behind the popup; the ClosePopup
		/// subscriptions in OnAppearing undo this.
		/// </summary>
		private async void OnFollowTapped(object sender, EventArgs e)
		{	
			if (App.Current.IsLogin)
			{
				layoutRoot.IsVisible =  false;
				NavBar.IsVisible = false;
				blurScreenImage.IsVisible = true;

				if (!_IsFollowing)
				{
					// Each popup is created on first use and reused afterwards, keeping the
					// category id and post it was built with.
					_FollowPopup = _FollowPopup ?? new FollowPopup(_CategoryId, _News);
					await PopupNavigation.Instance.PushAsync(_FollowPopup);
				}
				else
				{
					_UnfollowPopup = _UnfollowPopup ?? new UnfollowPopup(_CategoryId, _News);
					await PopupNavigation.Instance.PushAsync(_UnfollowPopup);
				}
			}
			else
			{
				App.FirebaseAnalytic.TrackEvent(EventName.ARTICLE, EventKey.GUEST_FOLLOW_CATEGORY_CLICK, ParseHelper.ToAnalyticLink(_News.Link));
				await UserDialogs.Instance.AlertAsync("You need to login first to follow the category.");
			}
		}

		/// <summary>
		/// App.IsWebViewLoaded acts as a gate: it is cleared before navigating, so further taps do
		/// nothing until it is set true again. For The Works posts, two posts by the author are
		/// loaded first and passed to TheWorksAuthorPage.
		/// </summary>
		private async void OnAuthorNameTapped(object sender, EventArgs e)
		{
			App.FirebaseAnalytic.TrackEvent(EventName.ARTICLE, EventKey.AUTHOR_PROFILE_CLICK, ParseHelper.ToAnalyticLink(_News.Link));

			if (App.IsWebViewLoaded)
			{
				App.IsWebViewLoaded = false;

				if (!_IsTheWorks)
				{
					await Navigation.PushAsync(new AuthorProfilePage(_NewsDetailViewModel.AuthorId, _News.NewsId, _NewsDetailViewModel.AuthorName));
				}
				else
				{
					UserDialogs.Instance.ShowLoading("Loading...");

					await GetWorksByAuthor(2);

					UserDialogs.Instance.HideLoading();

					await Navigation.PushAsync(new TheWorksAuthorPage(_NewsByAuthor, _News, _AuthorId));
 				}
			}
		}

		private async void OnCommentTapped(object sender, EventArgs e)
		{
			App.FirebaseAnalytic.TrackEvent(EventName.ARTICLE, EventKey.VIEW_COMMENTS, ParseHelper.ToAnalyticLink(_News.Link));
			await Navigation.PushAsync(new CommentPage(_News.NewsId, _NewsDetailViewModel.CommentResponse, _News));
		}

		/// <summary>
		/// Toggles the vote against the server: an unlike deletes VoteId, and a like creates a vote
		/// and stores its id for a later unlike. The flag, the count and LikedPostVotes change only
		/// when the service returns a non-null result. On an exception an alert is shown and the
		/// state is kept.
		/// </summary>
		private async void OnLikeTapped(object sender, EventArgs e)
		{
			if (App.Current.IsLogin)
			{
				// The dialog is disposed and nulled after every attempt, so this line recreates it
				// on the next tap.
				_Loading = _Loading ?? UserDialogs.Instance.Loading("Loading...");
				_Loading.Show();

				if (_IsLiked)
				{
					try
					{
						var result = await _UserService.DeleteLike(VoteId);

						_Loading?.Hide();
						_Loading?.Dispose();
						_Loading = null;

						if (result != null)
						{
							_IsLiked = false;

							App.FirebaseAnalytic.TrackEvent(EventName.ARTICLE, EventKey.UNLIKE_ARTICLE_SUCCESS, ParseHelper.ToAnalyticLink(_News.Link));

							// Removes every stored vote with the returned id, so a page opened
							// later for this post starts unliked.
							App.Current.LikedPostVotes.RemoveAll(x => x.VoteId == result.VoteId);
							_NewsDetailViewModel.LikeNumber--;
						}
					}
					catch (Exception)
					{
						_Loading?.Hide();
						_Loading?.Dispose();
						_Loading = null;

						await DisplayAlert("Error", "Fail to dislike article.", "Ok");
					}
				}
				else
				{
					try
					{
						var result = await _UserService.LikePost(_News.NewsId);

						_Loading?.Hide();
						_Loading?.Dispose();
						_Loading = null;

						if (result != null)
						{
							_IsLiked = true;
							App.Current.LikedPostVotes.Add(result);
							VoteId = result.VoteId;
							_NewsDetailViewModel.LikeNumber++;

							App.FirebaseAnalytic.TrackEvent(EventName.ARTICLE, EventKey.LIKE_ARTICLE_SUCCESS, ParseHelper.ToAnalyticLink(_News.Link));
						}
					}
					catch (Exception)
					{
						_Loading?.Hide();
						_Loading?.Dispose();
						_Loading = null;

						await DisplayAlert("Error", "Fail to like article.", "Ok");
					}
				}

				// This runs after both branches and reads _IsLiked, so a failed request leaves the
				// icon as it was.
				likeIcon.Source = _IsLiked ? "like_icon.png" : "dislike_icon.png";
			}
			else
			{
				App.FirebaseAnalytic.TrackEvent(EventName.ARTICLE, EventKey.GUEST_LIKE_BUTTON_CLICK, ParseHelper.ToAnalyticLink(_News.Link));
				await UserDialogs.Instance.AlertAsync("You need to login first to like the article.");
			}
		}

		private void CheckStateFollow()
		{
			// Depends on _CategoryId, so OnAppearing calls this again once a missing id has been
			// derived from the post.
			_IsFollowing = App.Current.CategoryIdFollowed.Contains(_CategoryId);

			followIcon.Source = _IsFollowing ? "unfollow_icon.png" : "follow_icon.png";
		}

		private void CheckLikedPost()
		{
			// Guests, and posts with no stored vote, leave _IsLiked false and the icon unchanged.
			if (App.Current.IsLogin)
			{
				var result = App.Current.LikedPostVotes.FirstOrDefault(x => x.PostId == _News.NewsId);

				if (result != null)
				{
					_IsLiked = true;
					VoteId = result.VoteId;

					likeIcon.Source = "like_icon.png";
				}
			}
		}

		/// <summary>
		/// Sets only the flag and icon; VoteId and the like count are left as they are.
		/// </summary>
		public void ChangeStateLike(bool isLiked)
		{
			_IsLiked = isLiked;

			likeIcon.Source = isLiked ? "like_icon.png" : "dislike_icon.png";
		}

		/// <summary>
		/// Runs on every appearance, including a return from the comment or author page, so the
		/// view model is recreated and the post is reloaded each time.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetUseSafeArea(this, true);
			var padding = Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SafeAreaInsets(this.On<Xamarin.Forms.PlatformConfiguration.iOS>());
			// The top inset is dropped, so only the side and bottom safe-area insets pad the page.
			padding.Top = 0;
			this.Padding = padding;

			_NewsDetailViewModel = new NewsDetailViewModel(this);
			_NewsDetailViewModel.IsBusy = true;
			BindingContext = _NewsDetailViewModel;

			// The locally stored post is used when present. Otherwise it is fetched by its id.
			var result = NewsTable.Manager.Find(x => x.NewsId == _News.NewsId);

			if (result == null)
			{
				result = await _NewsDetailViewModel.GetNewPost(_News.NewsId);
			}

			_News = result;

			// A post ID of -1 is treated as a failed load, and the method returns before any
			// handler is wired.
			if (_News.ID == -1)
			{
				await App.HomePage.DisplayAlert("Error", "Load failed", "OK");
				_NewsDetailViewModel.IsBusy = false;

				return;
			}

			_AuthorId = _News.AuthorId;
			// Recomputed from the post's categories, so it overrides the isTheWorks value passed
			// to the constructor.
			_IsTheWorks = _News.RawCategories.Contains(Constants.TheWorksCategories);

			if (_CategoryId == 0)
			{
				_CategoryId = ParseHelper.CategoryToCategoryId(_News.RawCategories);
				CheckStateFollow();
			}

			NavBar.ShowBackButton();
			_NewsDetailViewModel.SetCommentView(_News, _IsTheWorks);
			// Set after SetCommentView, which names the post's first category, so the badge shows the
			// category the page was opened for. _CategoryId must be a key of CategoriesCanFollow. If
			// it is not, this indexer throws.
			_NewsDetailViewModel.CategoryName = Constants.CategoriesCanFollow[_CategoryId];

			if (_IsTheWorks)
			{
				button.Text = "VIEW";
				NavBar.SetTitle("The Works");
			}
			else
			{
				NavBar.SetTitle("Writings");
			}

			// Attached here and detached in OnDisappearing, so repeated appearances do not stack
			// duplicate handlers.
			_LikeTap.Tapped += OnLikeTapped;
			_CommentTap.Tapped += OnCommentTapped;
			_AuthorNameTap.Tapped += OnAuthorNameTapped;
			_FollowTap.Tapped += OnFollowTapped;

			// Event for open linh
			webview.Navigating += OnWebViewNavigating;

			// MessageCenter event
			MessagingCenter.Subscribe<FollowPopup, bool>(this, "ClosePopup", (obj, args) =>
			{
				// ClosePopup restores the content hidden by OnFollowTapped and takes the popup's
				// follow result. The source argument is the cached popup, which is null until
				// first use, and MessagingCenter then accepts messages from any sender of that
				// type.
				blurScreenImage.IsVisible = false;
				NavBar.IsVisible = true;
				layoutRoot.IsVisible = true;

				_IsFollowing = args;
			}, _FollowPopup);

			MessagingCenter.Subscribe<UnfollowPopup, bool>(this, "ClosePopup", (obj, args) =>
			{
				blurScreenImage.IsVisible = false;
				NavBar.IsVisible = true;
				layoutRoot.IsVisible = true;

				_IsFollowing = args;
			}, _UnfollowPopup);

			// ChangeIcon updates both the flag and the icon while the popup is open; ClosePopup
			// updates only the flag.
			MessagingCenter.Subscribe<FollowPopup, bool>(this, "ChangeIcon", (obj, args) =>
			{
				_IsFollowing = args;
				followIcon.Source = _IsFollowing ? "unfollow_icon.png" : "follow_icon.png";
			}, _FollowPopup);

			MessagingCenter.Subscribe<UnfollowPopup, bool>(this, "ChangeIcon", (obj, args) =>
			{
				_IsFollowing = args;
				followIcon.Source = _IsFollowing ? "unfollow_icon.png" : "follow_icon.png";
			}, _UnfollowPopup);

			// IsBusy is cleared only after the full post has been loaded into the view model.
			await _NewsDetailViewModel.GetPost(_News);
			_NewsDetailViewModel.IsBusy = false;

			// The screenshot is taken only on the first appearance, after the post has loaded, so
			// the backdrop shows this page; the page-view event is tracked only then as well.
			if (blurScreenImage.Source is null)
			{
				var screenshotBytes = await DependencyService.Get<IScreenshotManager>().CaptureAsync();

				blurScreenImage.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(screenshotBytes));

				// The blur radius is 10 on non-Android platforms and 70 on Android.
				var blur = 10d;

				if (Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.Android)
				{
					blur = 70d;
				}

				blurScreenImage.Transformations = new List<FFImageLoading.Work.ITransformation>
				{
					new BlurredTransformation(blur)
				};

				var analyticLink = ParseHelper.ToAnalyticLink(_News.Link);

				// Pages opened with a post id are reported as reached from push notifications, and
				// all others as direct.
				App.FirebaseAnalytic.TrackPage(analyticLink, _PostId == 0 ? "direct" : "push notifications");
			}
		}

		/// <summary>
		/// Removes exactly what OnAppearing added, keeping the two balanced across repeated
		/// appearances.
		/// </summary>
		protected override void OnDisappearing()
		{
			_LikeTap.Tapped -= OnLikeTapped;
			_CommentTap.Tapped -= OnCommentTapped;
			_AuthorNameTap.Tapped -= OnAuthorNameTapped;
			_FollowTap.Tapped -= OnFollowTapped;

			webview.Navigating -= OnWebViewNavigating;

			MessagingCenter.Unsubscribe<FollowPopup, bool>(this, "ClosePopup");
			MessagingCenter.Unsubscribe<UnfollowPopup, bool>(this, "ClosePopup");

			MessagingCenter.Unsubscribe<FollowPopup, bool>(this, "ChangeIcon");
			MessagingCenter.Unsubscribe<UnfollowPopup, bool>(this, "ChangeIcon");

			base.OnDisappearing();
		}

		/// <summary>
		/// The works = 1171
		/// </summary>
		public async Task GetWorksByAuthor(int perPage)
		{
			// Two calls run in sequence. The first call's posts are appended to _NewsByAuthor, and
			// then GetRemoteWorksByAuthor runs in both branches with isFirstLoad true. If that
			// second call returns posts they replace the first list; if it returns none, the first
			// list stays. The second call handles its own exceptions, so this catch reports only
			// failures of the first.
			try
			{
				var result = await _PostService.GetAllPostsByAuthor(_AuthorId, Constants.TheWorksCategories, _News.NewsId, _CurrentPage, perPage);

				var list = result.posts;

				if (list != null && list.Any())
				{
					_NewsByAuthor = _NewsByAuthor ?? new ObservableRangeCollection<NewsTable>();
					var posts = new List<NewsTable>();

					foreach (var item in list)
					{
						posts.Add(item);
					}

					_NewsByAuthor.AddRange(posts, NotifyCollectionChangedAction.Add);

					// This is the page's own IsBusy, not the view model's.
					IsBusy = false;

					await GetRemoteWorksByAuthor(perPage, true);
				}
				else
				{
					await GetRemoteWorksByAuthor(perPage, true);
					IsBusy = false;
				}
			}
			catch (Exception)
			{
				IsBusy = false;
				await App.HomePage.DisplayAlert("Error", "Load failed", "OK");
			}
		}

		private async Task GetRemoteWorksByAuthor(int perPage, bool isFirstLoad = false)
		{
			try
			{
				var result = await _PostService.GetRemoteAllPostsByAuthor(_AuthorId, Constants.TheWorksCategories, 
																		  _News.NewsId, _CurrentPage, perPage);

				var list = result.posts;

				if (list != null && list.Any())
				{
					// The collection is replaced only when the response has posts, so an empty
					// response keeps the earlier results.
					if (isFirstLoad)
					{
						_NewsByAuthor = new ObservableRangeCollection<NewsTable>();
					}

					foreach (var post in list)
					{
						// Posts already present with the same NewsId are skipped, and each check
						// scans the whole collection.
						var item = _NewsByAuthor.FirstOrDefault(x => x.NewsId == post.NewsId);

						if (item == null)
						{
							_NewsByAuthor.Add(post);
						}
					}
				}
			}
			catch
			{
				await App.HomePage.DisplayAlert("Error", "Load failed", "OK");
			}
		}
	}
}
