/*
 * Code-behind for a page that shows a news item with its author's other works and lets the user
 * like it, open its comments or follow it. The constructor wires the tap recognizers, side menu,
 * nav bar, header sizing and two view models, binds the page to the works/author view model and
 * requests the author's data. OnAppearing reloads the news record, attaches the tap handlers and
 * popup message subscriptions, loads the post and prepares a blurred screenshot; OnDisappearing
 * detaches them again, so taps and messages are handled only while the page is visible. Like state
 * lives in _IsLiked and VoteId and is mirrored in App.Current.LikedPostVotes, while follow state
 * lives in _IsFollowing and is updated by popup messages.
 */
namespace TelleRo.Views {
    using System;
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    public partial class TheWorksAuthorPage : global::SlideOverKit.MenuContainerPage {
        private readonly global::TelleRo.ViewModels.TheWorksAuthorViewModel _TheWorksAuthorViewModel;
        /// <summary>
        /// Used only for its post data: OnAppearing loads the post through it, and its comment
        /// response and comment count feed the comment page and the bound view model.
        /// </summary>
        private readonly global::TelleRo.ViewModels.NewsDetailViewModel _NewsDetailViewModel;
        private readonly global::TelleRo.Services.UserService _UserService;
        /// <summary>
        /// Replaced in OnAppearing by the matching record from NewsTable.Manager when one exists,
        /// so later taps use that copy.
        /// </summary>
        private global::TelleRo.Tables.NewsTable _News;
        /// <summary>
        /// Id of the current user's vote on this post, taken from LikedPostVotes or from a LikePost
        /// response; OnLikeTapped passes it to DeleteLike to remove the like.
        /// </summary>
        public long VoteId;
        /// <summary>
        /// Both popups are created lazily on the first follow tap and then reused, and OnAppearing
        /// uses them as the sender filter for popup messages.
        /// </summary>
        private global::TelleRo.Views.FollowPopup _FollowPopup;
        private global::TelleRo.Views.UnfollowPopup _UnfollowPopup;
        private global::TelleRo.Views.DetailSideMenu _SlideMenu;
        /// <summary>
        /// Decides whether a follow tap opens the follow or the unfollow popup.
        /// </summary>
        private bool _IsFollowing;
        private bool _IsLiked;
        /// <summary>
        /// Created in the constructor; after each like request it is hidden, disposed and nulled,
        /// and OnLikeTapped creates a new one when it is null.
        /// </summary>
        private global::Acr.UserDialogs.IProgressDialog _Loading;
        /// <summary>
        /// Attached to the views in the constructor, but their Tapped handlers are added only in
        /// OnAppearing.
        /// </summary>
        private global::Xamarin.Forms.TapGestureRecognizer _LikeTap;
        private global::Xamarin.Forms.TapGestureRecognizer _CommentTap;
        private global::Xamarin.Forms.TapGestureRecognizer _FollowTap;

        public TheWorksAuthorPage(global::TelleRo.Helpers.ObservableRangeCollection<global::TelleRo.Tables.NewsTable> newsByAuthor, global::TelleRo.Tables.NewsTable news, int authorId) {
            this._UserService = new global::TelleRo.Services.UserService();
            this._Loading = Acr.UserDialogs.UserDialogs.Instance.Loading("Loading...", null, null, false, null);
            this._LikeTap = new global::Xamarin.Forms.TapGestureRecognizer();
            this._CommentTap = new global::Xamarin.Forms.TapGestureRecognizer();
            this._FollowTap = new global::Xamarin.Forms.TapGestureRecognizer();
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            this.BackgroundColor = App.StatusBarColor;
            this._News = news;
            // Both checks set icons, so they must follow InitializeComponent, and CheckLikedPost
            // reads _News, so it must follow the assignment above.
            this.CheckStateFollow();
            this.CheckLikedPost();
            this._SlideMenu = new DetailSideMenu(this);
            SlideMenu = _SlideMenu;
            NavBar.ShowMenu = () => {
                ShowMenu();
            };
            NavBar.BackPressed = async () => {
                await Navigation.PopAsync(true);
            };
            NavBar.ShowBackButton();
            NavBar.SetTitle("The Works");
            comment.GestureRecognizers.Add(_CommentTap);
            like.GestureRecognizers.Add(_LikeTap);
            follow.GestureRecognizers.Add(_FollowTap);
            // Scales the header to the page width while keeping its aspect ratio; an 800x400 image
            // on a 400-wide page gets width 400 and height (400 / 800) * 400 = 200.
            headerImage.Success += (sender, e) => {
                var imageWidth = e.ImageInformation.OriginalWidth;
                var imageHeight = e.ImageInformation.OriginalHeight;
                var currentWidth = App.Current.MainPage.Width;
                headerImage.WidthRequest = currentWidth;
                headerImage.HeightRequest = (currentWidth / imageWidth) * imageHeight;
            };
            this._NewsDetailViewModel = new global::TelleRo.ViewModels.NewsDetailViewModel(this, news, true);
            this._TheWorksAuthorViewModel = new global::TelleRo.ViewModels.TheWorksAuthorViewModel(this, news, newsByAuthor);
            // The page binds to the works/author view model, while the comment data come from the
            // separate news-detail view model.
            this.BindingContext = _TheWorksAuthorViewModel;
            // The author id is passed to the view model as a string.
            this._TheWorksAuthorViewModel.GetAuthorData(authorId.ToString());
        }

        /// <summary>
        /// For a logged-in user the page layout and nav bar are hidden and the blurred screenshot
        /// is shown behind the popup; a ClosePopup message restores them. A logged-out user only
        /// sees an alert.
        /// </summary>
        async void OnFollowTapped(object sender, global::System.EventArgs e) {
            if (App.Current.IsLogin) {
                layoutRoot.IsVisible = false;
                NavBar.IsVisible = false;
                blurScreenImage.IsVisible = true;
                if (!_IsFollowing) {
                    if (_FollowPopup == null) {
                        // Uses the same fixed id that CheckStateFollow looks for in
                        // CategoryIdFollowed.
                        _FollowPopup = new FollowPopup(1171, _News);
                    }
                    await global::Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(_FollowPopup, true);
                } else {
                    if (_UnfollowPopup == null) {
                        _UnfollowPopup = new UnfollowPopup(1171, _News);
                    }
                    await global::Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(_UnfollowPopup, true);
                }
            } else {
                await global::Acr.UserDialogs.UserDialogs.Instance.AlertAsync("You need to login first to follow the category", null, null, null);
            }
        }

        async void OnCommentTapped(object sender, EventArgs e) {
            // Passes the comment response loaded by GetPost in OnAppearing.
            await Navigation.PushAsync(new CommentPage(_News.NewsId, _NewsDetailViewModel.CommentResponse, _News));
        }

        async void OnLikeTapped(object sender, EventArgs e) {
            if (App.Current.IsLogin) {
                if (_Loading == null) {
                    _Loading = Acr.UserDialogs.UserDialogs.Instance.Loading("Loading...", null, null, false, null);
                }
                _Loading.Show();
                if (_IsLiked) {
                    try {
                        // Unlike path: on a non-null response every stored vote with the returned
                        // VoteId is removed and the like count drops by one; a null response
                        // leaves the state unchanged.
                        var response = await _UserService.DeleteLike(VoteId);
                        if (_Loading != null) {
                            _Loading.Hide();
                            _Loading.Dispose();
                            _Loading = null;
                        }
                        if (response != null) {
                            _IsLiked = false;
                            global::TelleRo.App.Current.LikedPostVotes.RemoveAll(x => x.VoteId == response.VoteId);
                            _TheWorksAuthorViewModel.LikeNumber--;
                        }
                    } catch (Exception) {
                        if (_Loading != null) {
                            _Loading.Hide();
                            _Loading.Dispose();
                            _Loading = null;
                        }
                        await DisplayAlert("Error", "Fail to dislike article.", "Ok");
                    }
                } else {
                    try {
                        // Like path: the returned vote is stored in the app list and its VoteId
                        // kept, so the next tap can delete it.
                        var response = await _UserService.LikePost(_News.NewsId);
                        if (_Loading != null) {
                            _Loading.Hide();
                            _Loading.Dispose();
                            _Loading = null;
                        }
                        if (response != null) {
                            _IsLiked = true;
                            global::TelleRo.App.Current.LikedPostVotes.Add(response);
                            VoteId = response.VoteId;
                            _TheWorksAuthorViewModel.LikeNumber++;
                        }
                    } catch (Exception) {
                        if (_Loading != null) {
                            _Loading.Hide();
                            _Loading.Dispose();
                            _Loading = null;
                        }
                        await DisplayAlert("Error", "Fail to like article.", "Ok");
                    }
                }
                // The icon is redrawn from _IsLiked after either path, so a failed or empty
                // response shows the state that was kept.
                if (_IsLiked) {
                    likeIcon.Source = "like_icon.png";
                } else {
                    likeIcon.Source = "dislike_icon.png";
                }
            } else {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("You need to login first to like the article.", null, null, null);
            }
        }

        /// <summary>
        /// Follow state is read from the app's followed-category list and shown through the follow
        /// icon.
        /// </summary>
        private void CheckStateFollow() {
            _IsFollowing = global::TelleRo.App.Current.CategoryIdFollowed.Contains(1171);
            if (_IsFollowing) {
                followIcon.Source = "unfollow_icon.png";
            } else {
                followIcon.Source = "follow_icon.png";
            }
        }

        /// <summary>
        /// Only sets the liked state; when the user is logged out or has no vote on this post,
        /// _IsLiked stays false and the icon keeps its XAML source.
        /// </summary>
        private void CheckLikedPost() {
            if (App.Current.IsLogin) {
                var likedPost = App.Current.LikedPostVotes.FirstOrDefault(x => x.PostId == _News.NewsId);
                if (likedPost != null) {
                    _IsLiked = true;
                    VoteId = likedPost.VoteId;
                    likeIcon.Source = "like_icon.png";
                }
            }
        }

        /// <summary>
        /// Unlike OnLikeTapped, this changes only the flag and the icon, not VoteId or the like
        /// count.
        /// </summary>
        public void ChangeStateLike(bool isLiked) {
            if (isLiked) {
                _IsLiked = true;
                likeIcon.Source = "like_icon.png";
            } else {
                _IsLiked = false;
                likeIcon.Source = "dislike_icon.png";
            }
        }

        protected override async void OnAppearing() {
            base.OnAppearing();
            App.SetSafeArea(this);
            // Keeps the current _News when the local table has no record with this NewsId.
            var news = global::TelleRo.Tables.NewsTable.Manager.Find(x => x.NewsId == _News.NewsId);
            if (news != null) {
                _News = news;
            }
            // Added here and removed in OnDisappearing, so each appearance adds exactly one
            // handler per recognizer.
            _LikeTap.Tapped += OnLikeTapped;
            _CommentTap.Tapped += OnCommentTapped;
            _FollowTap.Tapped += OnFollowTapped;
            // ClosePopup undoes the hiding done in OnFollowTapped and records the follow state the
            // popup reports.
            MessagingCenter.Subscribe<FollowPopup, bool>(this, "ClosePopup", (obj, args) => {
                blurScreenImage.IsVisible = false;
                NavBar.IsVisible = true;
                layoutRoot.IsVisible = true;
                _IsFollowing = args;
            }, _FollowPopup);
            MessagingCenter.Subscribe<UnfollowPopup, bool>(this, "ClosePopup", (obj, args) => {
                blurScreenImage.IsVisible = false;
                NavBar.IsVisible = true;
                layoutRoot.IsVisible = true;
                _IsFollowing = args;
            }, _UnfollowPopup);
            // ChangeIcon updates the follow state and switches the icon to match it.
            MessagingCenter.Subscribe<FollowPopup, bool>(this, "ChangeIcon", (obj, args) => {
                _IsFollowing = args;
                if (_IsFollowing) {
                    followIcon.Source = "unfollow_icon.png";
                } else {
                    followIcon.Source = "follow_icon.png";
                }
            }, _FollowPopup);
            MessagingCenter.Subscribe<UnfollowPopup, bool>(this, "ChangeIcon", (obj, args) => {
                _IsFollowing = args;
                if (_IsFollowing) {
                    followIcon.Source = "unfollow_icon.png";
                } else {
                    followIcon.Source = "follow_icon.png";
                }
            }, _UnfollowPopup);
            // IsBusy is set around GetPost, and the comment count is copied to the bound view
            // model only after the post has loaded.
            _NewsDetailViewModel.IsBusy = true;
            await _NewsDetailViewModel.GetPost(_News);
            _TheWorksAuthorViewModel.CommentNumber = _NewsDetailViewModel.CommentNumber;
            _NewsDetailViewModel.IsBusy = false;
            // The screenshot is captured only while blurScreenImage has no source, so it happens
            // once per page, with a blur radius of 70 on Android and 10 elsewhere.
            if (blurScreenImage.Source == null) {
                var screenshotBytes = await DependencyService.Get<global::TelleRo.NativeFeatures.IScreenshotManager>().CaptureAsync();
                blurScreenImage.Source = ImageSource.FromStream(() => new System.IO.MemoryStream(screenshotBytes));
                var blurRadius = 10d;
                if (Xamarin.Forms.Device.RuntimePlatform == "Android") {
                    blurRadius = 70d;
                }
                blurScreenImage.Transformations = new global::System.Collections.Generic.List<global::FFImageLoading.Work.ITransformation>() {
                    new global::FFImageLoading.Transformations.BlurredTransformation(blurRadius)
                };
            }
        }

        /// <summary>
        /// Removes every handler and subscription added in OnAppearing, so a hidden page no longer
        /// reacts to taps or popup messages.
        /// </summary>
        protected override void OnDisappearing() {
            _LikeTap.Tapped -= OnLikeTapped;
            _CommentTap.Tapped -= OnCommentTapped;
            _FollowTap.Tapped -= OnFollowTapped;
            MessagingCenter.Unsubscribe<FollowPopup, bool>(this, "ClosePopup");
            MessagingCenter.Unsubscribe<UnfollowPopup, bool>(this, "ClosePopup");
            MessagingCenter.Unsubscribe<FollowPopup, bool>(this, "ChangeIcon");
            MessagingCenter.Unsubscribe<UnfollowPopup, bool>(this, "ChangeIcon");
            base.OnDisappearing();
        }
    }
}
