/*
 * Backs a two-tab home screen: one tab lists the latest posts and the other lists posts from the
 * categories the user follows. Both lists are paged through a PostService and exposed as bindable
 * collections. Each tab's first load asks GetAllPosts for page 1, shows that result, then asks
 * GetRemoteAllPosts for page 1 and merges it in; load-more commands advance a per-tab page counter
 * and call only the remote method. Every merge copies the current items, appends posts whose
 * NewsId is not yet present, sorts by PublishedDate newest first and refills the collection in
 * place. The first load of the Latest tab also pulls the first returned post out into FirstPost,
 * which is shown apart from the list.
 */
using DLToolkit.Forms.Controls;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Tables;
using TelleRo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    /// <summary>
    /// Inherits IsBusy and SetProperty from BaseViewModel; every property setter below goes through
    /// SetProperty.
    /// </summary>
    public class LatestViewModel : BaseViewModel
    {
        #region Data Members
        /// <summary>
        /// One PostService instance serves the requests of both tabs.
        /// </summary>
        private readonly PostService _PostService = new PostService();

        private readonly UserService _UserService = new UserService();

        /// <summary>
        /// Page number used for the Latest tab's next remote request; GetRemotePosts resets it to 1
        /// on a first load and LoadMore advances it by one.
        /// </summary>
        int _CurrentPageLatest = 1;

        /// <summary>
        /// Page number for the Following tab; GetFollowingPosts resets it to 1 and
        /// LoadMoreFollowing advances it.
        /// </summary>
        int _CurrentPageFollowing = 1;

        /// <summary>
        /// Set while a Latest fetch runs; LoadMore polls it before it pages so its request does not
        /// overlap a first load.
        /// </summary>
        bool _IsLoadingRemoteLatest;

        /// <summary>
        /// Set while a Following remote fetch runs; GetFollowingRemotePosts returns at once while
        /// it is set, and LoadMoreFollowing waits for it to clear.
        /// </summary>
        bool _IsLoadingRemoteFollowing;

        /// <summary>
        /// Starts with the Latest tab selected; ChangeState compares against this field to ignore
        /// taps on the tab that is already selected.
        /// </summary>
        bool _IsLatest = true;

        bool _IsFollowing = false;

        /// <summary>
        /// Stays hidden until a Latest load has finished; GetPosts sets it on both its success
        /// paths.
        /// </summary>
        bool _IsHeaderVisible = false;

        /// <summary>
        /// Count reported for the Latest list. GetPosts stores the reported value plus one, and
        /// GetRemotePosts stores the raw value.
        /// </summary>
        int _TotalRecords;

        int _FollowingTotalRecords;

        /// <summary>
        /// First post of the first Latest page. It is removed from the page before merging and
        /// filtered out by NewsId later, so it never appears in Items as well.
        /// </summary>
        LatestNews _FirstPost;

        /// <summary>
        /// Null until the first Latest load. GetPosts uses the null value to choose its first-load
        /// path, and LoadMore does nothing while it is null.
        /// </summary>
        ObservableRangeCollection<LatestNews> _Items;

        /// <summary>
        /// Unlike _Items, this collection exists from the start, so GetFollowingPosts can clear it
        /// without a null check.
        /// </summary>
        ObservableRangeCollection<LatestNews> _FollowingItems = new ObservableRangeCollection<LatestNews>();

        /// <summary>
        /// Initial tab styling; ChangeState overwrites all six styling values on every real tab
        /// switch.
        /// </summary>
        Color _LatestTextColor = Color.Black;

        Color _FollowingTextColor = Color.Gray;

        double _LatestLineHeight = 3;

        double _FollowingLineHeight = 1;

        Color _LatestLineColor = Color.FromHex("#EE582E");

        Color _FollowingLineColor = Color.Gray;

        /// <summary>
        /// True while a LoadMore page request runs.
        /// </summary>
        bool _IsLatestLoading;

        /// <summary>
        /// True while a LoadMoreFollowing page request runs.
        /// </summary>
        bool _IsFollowingLoading;

        /// <summary>
        /// Re-entry guard for GetFollowingPosts; a call made while it is set returns at once.
        /// </summary>
        bool _IsFollowingBusy = false;
        /// <summary>
        /// List view whose FlowEmptyTemplate GetFollowingPosts swaps between the empty-state
        /// template and the loading-indicator template.
        /// </summary>
        readonly FlowListView _FollowingListView;

        /// <summary>
        /// Public so that other code can cancel Following loads. The Following paths check it,
        /// throw OperationCanceledException, and their catch blocks replace it with a fresh source
        /// so the next load is not cancelled as well.
        /// </summary>
        public CancellationTokenSource CancellationToken;

        bool _IsLatestIndicatorShow = false;

        bool _IsFollowingIndicatorShow = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Builds the Following load-more command eagerly and stores it in a readonly field; the
        /// other commands are created lazily on first access.
        /// </summary>
        public LatestViewModel(FlowListView followingListView)
        {
            IsHeaderVisible = false;
            this._FollowingListView = followingListView;
            CancellationToken = new CancellationTokenSource();
            _FollowingLoadMore = new Command(async () => await LoadMoreFollowing());
        }
        #endregion

        #region Methods
        /// <summary>
        /// Fetches the next Following page, with a fixed page size of 10, and appends it to
        /// FollowingItems. Loading stays off until a first load has produced items, and it waits
        /// for any remote fetch that is already running.
        /// </summary>
        async Task LoadMoreFollowing()
        {
            try
            {
                // Paging only continues a list that a first load has filled.
                if (FollowingItems == null || FollowingItems.Count == 0)
                {
                    return;
                }

                // Polls every 100 ms until the first load or the previous page request clears the
                // flag.
                while (_IsLoadingRemoteFollowing)
                {
                    await Task.Delay(100);
                }

                // The list is checked again after the wait, because GetFollowingPosts may have
                // cleared it during the wait.
                if (FollowingItems == null || !FollowingItems.Any())
                {
                    return;
                }

                IsFollowingLoading = true;
                // The throw leaves the try block, so the fresh token source is actually created in
                // the OperationCanceledException catch below.
                if (CancellationToken.IsCancellationRequested)
                {
                    CancellationToken.Token.ThrowIfCancellationRequested();
                    CancellationToken = new CancellationTokenSource();
                }
                // Advanced before the request. GetFollowingRemotePosts catches its own errors, so
                // the counter stays advanced whatever the fetch returns.
                _CurrentPageFollowing += 1;
                await GetFollowingRemotePosts(10, false);
            }
            catch (OperationCanceledException ex)
            {
                LoggingService.Instance.LogWithCurrentMethodName(new Dictionary<string, string> { { "Payload1", ex.ToString() } });
                CancellationToken = new CancellationTokenSource();
            }
            catch (Exception ex)
            {
                LoggingService.Instance.LogWithCurrentMethodName(new Dictionary<string, string> { { "Payload1", ex.ToString() } });
            }
            // Every exception is caught above, so the flag is cleared on each exit path that set
            // it; the early returns above run before it was set.
            IsFollowingLoading = false;
        }

        /// <summary>
        /// Latest-tab first load. It shows the GetAllPosts result for the current page at once,
        /// then replaces it through GetRemotePosts with isFirstLoad set. Any exception ends in the
        /// catch, which shows an alert only when there is nothing on screen.
        /// </summary>
        public async Task GetPosts(int perPage)
        {
            try
            {
                _IsLoadingRemoteLatest = true;
                IsLatestIndicatorShow = true;
                (List<NewsTable> tables, int totalRecords) = await _PostService.GetAllPosts(Constants.LatestCategories, _CurrentPageLatest, perPage);
                if (tables != null && tables.Any())
                {
                    // The first call takes this path. Later calls keep the existing FirstPost and
                    // only merge new posts.
                    if (Items == null)
                    {
                        // If the service reports 40, this stores 41; GetRemotePosts later stores
                        // its own raw count, but only when it returns posts.
                        TotalRecords = totalRecords + 1;
                        Items = new ObservableRangeCollection<LatestNews>();
                        var post = tables.FirstOrDefault();
                        FirstPost = new LatestNews()
                        {
                            BackgroundColor = ParseHelper.CategoryToBackground(0),
                            Category = ParseHelper.CategoryToCategoryName(post.RawCategories),
                            News = post
                        };
                        // Removing the first element keeps the headline post out of the loop
                        // below. For example, a page of 10 yields FirstPost plus at most 9 list
                        // items.
                        _ = tables.Remove(tables.FirstOrDefault());
                    }

                    List<LatestNews> newItems = new List<LatestNews>();
                    foreach (var post in tables)
                    {
                        var newItem = new LatestNews
                        {
                            News = post,
                            BackgroundColor = ParseHelper.CategoryToBackground(0),
                            Category = ParseHelper.CategoryToCategoryName(post.RawCategories)
                        };
                        // Linear scan per post, so the check costs existing count times page size;
                        // it skips posts already in Items.
                        if (Items == null || Items.FirstOrDefault(x => x.News.NewsId == post.NewsId) == null)
                        {
                            // Also keeps FirstPost out of the list when it arrives again in a
                            // later page.
                            if (FirstPost == null || post.NewsId != FirstPost.News.NewsId)
                            {
                                newItems.Add(newItem);
                            }
                        }
                    }
                    // Items is non-null here because the first-load branch created it, so the
                    // fallback list is not used on this path.
                    var existingItems = Items?.ToList() ?? new List<LatestNews>();
                    existingItems.AddRange(newItems);
                    existingItems = existingItems.OrderByDescending(x => x.News.PublishedDate).ToList();
                    Items.Clear();
                    Items.AddRange(existingItems);

                    // The cached result is visible at this point, so the indicator is hidden
                    // before the slower remote refresh starts.
                    IsLatestIndicatorShow = false;
                    IsBusy = false;
                    IsHeaderVisible = true;

                    // With isFirstLoad set, the refresh resets the page to 1 and rebuilds Items
                    // and FirstPost from the remote result if that result is non-empty.
                    await GetRemotePosts(perPage, true);
                }
                else
                {
                    // The cached result was empty, so the remote first load alone fills the list.
                    await GetRemotePosts(perPage, true);
                    IsBusy = false;
                    IsHeaderVisible = true;
                }
                _IsLoadingRemoteLatest = false;
            }
            catch (Exception)
            {
                // GetRemotePosts has no catch of its own, so its failures end here, and this catch
                // also resets the loading flag it left set.
                IsBusy = false;
                if (Items == null || !Items.Any())
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Load failed", "Error");
                }
                _IsLoadingRemoteLatest = false;
            }
            IsLatestIndicatorShow = false;
        }

        /// <summary>
        /// Fetches one Latest page from the remote method and merges it into Items. Exceptions
        /// propagate to GetPosts or LoadMore, which reset _IsLoadingRemoteLatest themselves. An
        /// empty result leaves Items, FirstPost and TotalRecords unchanged.
        /// </summary>
        private async Task GetRemotePosts(int perPage, bool isFirstLoad = false)
        {
            _IsLoadingRemoteLatest = true;
            if (isFirstLoad)
            {
                _CurrentPageLatest = 1;
            }
            (List<NewsTable> tables, int totalRecords) = await _PostService.GetRemoteAllPosts(Constants.LatestCategories, _CurrentPageLatest, perPage);
            if (tables != null && tables.Any())
            {
                TotalRecords = totalRecords;
                if (isFirstLoad)
                {
                    // A new collection means the merge below contains only this page. SetProperty
                    // publishes the new instance to bindings.
                    Items = new ObservableRangeCollection<LatestNews>();
                    var post = tables.FirstOrDefault();
                    FirstPost = new LatestNews()
                    {
                        BackgroundColor = ParseHelper.CategoryToBackground(0),
                        Category = ParseHelper.CategoryToCategoryName(post.RawCategories),
                        News = post
                    };
                    // Same headline extraction as in GetPosts, so the remote result decides
                    // FirstPost.
                    _ = tables.Remove(tables.FirstOrDefault());
                }

                List<LatestNews> newItems = new List<LatestNews>();
                foreach (var post in tables)
                {
                    var newItem = new LatestNews
                    {
                        News = post,
                        BackgroundColor = ParseHelper.CategoryToBackground(0),
                        Category = ParseHelper.CategoryToCategoryName(post.RawCategories)
                    };
                    if (Items == null || Items.FirstOrDefault(x => x.News.NewsId == post.NewsId) == null)
                    {
                        if (FirstPost == null || post.NewsId != FirstPost.News.NewsId)
                        {
                            newItems.Add(newItem);
                        }
                    }
                }
                var existingItems = Items?.ToList() ?? new List<LatestNews>();
                existingItems.AddRange(newItems);
                // Sorting newest first after appending puts late-published items from later pages
                // into date order rather than arrival order.
                existingItems = existingItems.OrderByDescending(x => x.News.PublishedDate).ToList();
                Items.Clear();
                Items.AddRange(existingItems);
            }
            _IsLoadingRemoteLatest = false;
        }

        /// <summary>
        /// Following-tab first load. It shows the GetAllPosts result for page 1, then merges
        /// GetFollowingRemotePosts page 1 into it. Logged-out users, and users with no followed
        /// categories, get the empty-state template and an emptied list.
        /// </summary>
        public async Task GetFollowingPosts(int perPage)
        {
            try
            {
                if (IsFollowingBusy)
                {
                    return;
                }
                IsFollowingIndicatorShow = true;
                if (!App.Current.IsLogin || !App.Current.CategoryIdFollowed.Any())
                {
                    IsFollowingIndicatorShow = false;
                    // Shows the empty-state template in place of the loading one because nothing
                    // will be fetched.
                    _FollowingListView.FlowEmptyTemplate =
                        (DataTemplate)App.Current.Resources["EmptyDataTemplateLatestView"];
                    if (FollowingItems != null && FollowingItems.Any())
                    {
                        FollowingItems.Clear();
                    }
                    return;
                }
                if (App.Current.CategoryIdFollowed.Any())
                {
                    // Shows the loading-indicator template while the list is empty during the
                    // fetch.
                    _FollowingListView.FlowEmptyTemplate =
                        (DataTemplate)App.Current.Resources["EmptyDataTemplateLatestViewIndicator"];
                    // IsBusy is raised only when the Following tab is selected; otherwise it keeps
                    // its value.
                    IsBusy |= IsFollowing;
                    App.Current.IsFollowingChanged = false;
                }
                // Cleared so that the remote call below is not blocked by a flag left over from an
                // earlier fetch.
                _IsLoadingRemoteFollowing = false;
                _CurrentPageFollowing = 1;
                IsFollowingBusy = true;
                (List<NewsTable>, int) result =
                    await _PostService.GetAllPosts(
                        ParseHelper.ParseFollowCategory(App.Current.CategoryIdFollowed),
                        _CurrentPageFollowing, perPage);
                // Cleared before the result is checked, so an empty result also empties the list.
                FollowingItems.Clear();
                if (result.Item1 != null && result.Item1.Any())
                {
                    // The same plus-one adjustment as TotalRecords in GetPosts; the remote pass
                    // stores the raw count.
                    FollowingTotalRecords = result.Item2 + 1;
                    // The new empty collection means the merge holds only this page, and the
                    // NewsId check in the loop finds nothing to skip.
                    FollowingItems = new ObservableRangeCollection<LatestNews>();
                    List<LatestNews> newItems = new List<LatestNews>();
                    foreach (var post in result.Item1)
                    {
                        var newItem = new LatestNews
                        {
                            News = post,
                            BackgroundColor = ParseHelper.CategoryToBackground(0),
                            Category = ParseHelper.CategoryToCategoryName(post.RawCategories),
                        };
                        if (FollowingItems == null ||
                            FollowingItems.FirstOrDefault(x => x.News.NewsId == post.NewsId) ==
                            null)
                        {
                            newItems.Add(newItem);
                        }
                    }
                    var existingItems = FollowingItems?.ToList() ?? new List<LatestNews>();
                    existingItems.AddRange(newItems);
                    existingItems = existingItems.OrderByDescending(x => x.News.PublishedDate).ToList();
                    FollowingItems.Clear();
                    FollowingItems.AddRange(existingItems);

                    IsFollowingIndicatorShow = false;
                    IsFollowingBusy = false;
                    // Clears IsBusy only when the Following tab is selected, matching the
                    // conditional raise above.
                    IsBusy &= !IsFollowing;

                    // The page counter is already 1, so the remote call fetches page 1 again and
                    // merges it into the list shown above without replacing it.
                    await GetFollowingRemotePosts(perPage, true);
                }
                else
                {
                    await GetFollowingRemotePosts(perPage, true);
                    IsFollowingBusy = false;
                    IsBusy &= !IsFollowing;
                }
                _IsLoadingRemoteFollowing = false;
            }
            catch (Exception)
            {
                IsFollowingBusy = false;
                _IsLoadingRemoteFollowing = false;
            }
            IsFollowingIndicatorShow = false;
        }

        /// <summary>
        /// Fetches one Following page from the remote method and merges it into FollowingItems. It
        /// does nothing when logged out, when no categories are followed, or while another fetch
        /// runs. Errors and cancellations are swallowed after the loading flag is reset.
        /// </summary>
        private async Task GetFollowingRemotePosts(int perPage, bool isFirstLoad = false)
        {
            try
            {
                if (!App.Current.IsLogin || !App.Current.CategoryIdFollowed.Any() || _IsLoadingRemoteFollowing)
                {
                    return;
                }
                if (CancellationToken.IsCancellationRequested)
                {
                    CancellationToken.Token.ThrowIfCancellationRequested();
                    CancellationToken = new CancellationTokenSource();
                }
                _IsLoadingRemoteFollowing = true;
                (List<NewsTable>, int) result =
                    await _PostService.GetRemoteAllPosts(
                        ParseHelper.ParseFollowCategory(App.Current.CategoryIdFollowed),
                        _CurrentPageFollowing, perPage);
                if (result.Item1 != null && result.Item1.Any())
                {
                    // Stores the raw count, replacing the plus-one value set by GetFollowingPosts.
                    FollowingTotalRecords = result.Item2;
                    if (FollowingItems == null)
                    {
                        FollowingItems = new ObservableRangeCollection<LatestNews>();
                    }
                    List<LatestNews> newItems = new List<LatestNews>();
                    foreach (var post in result.Item1)
                    {
                        // Checked per post, so a cancellation during the merge abandons the whole
                        // page and leaves FollowingItems unchanged.
                        if (CancellationToken.IsCancellationRequested)
                        {
                            CancellationToken.Token.ThrowIfCancellationRequested();
                            CancellationToken = new CancellationTokenSource();
                        }
                        var newItem = new LatestNews
                        {
                            News = post,
                            BackgroundColor = ParseHelper.CategoryToBackground(0),
                            Category = ParseHelper.CategoryToCategoryName(post.RawCategories),
                        };
                        if (FollowingItems == null ||
                            FollowingItems.FirstOrDefault(x => x.News.NewsId == post.NewsId) == null)
                        {
                            newItems.Add(newItem);
                        }
                    }
                    // Same copy, append, sort and refill merge as the Latest tab, keyed on NewsId.
                    var existingItems = FollowingItems?.ToList() ?? new List<LatestNews>();
                    existingItems.AddRange(newItems);
                    existingItems = existingItems.OrderByDescending(x => x.News.PublishedDate).ToList();
                    FollowingItems.Clear();
                    FollowingItems.AddRange(existingItems);
                }
                _IsLoadingRemoteFollowing = false;
            }
            catch (OperationCanceledException _)
            {
                // A fresh source lets the next Following load run; the cancelled source would
                // otherwise stop every later call.
                CancellationToken = new CancellationTokenSource();
                _IsLoadingRemoteFollowing = false;
                return;
            }
            catch (Exception)
            {
                _IsLoadingRemoteFollowing = false;
                return;
            }
        }

        /// <summary>
        /// Switches the selected tab and restyles both tab headers. The selected tab gets line
        /// height 3 and the first colour set, and the other tab gets line height 1 and the second
        /// colour set. A tap on the tab that is already selected returns early, so no duplicate
        /// analytics event is recorded.
        /// </summary>
        private void ChangeState(bool isLatest)
        {
            if (_IsLatest == isLatest)
            {
                return;
            }

            IsLatest = isLatest;
            // The two flags are kept opposite so that exactly one tab reads as selected.
            IsFollowing = !isLatest;
            if (isLatest)
            {
                LatestTextColor = Color.FromHex("#4A4A4A");
                LatestLineHeight = 3;
                LatestLineColor = Color.FromHex("#EE582E");

                FollowingTextColor = Color.FromHex("#D5D5D5");
                FollowingLineHeight = 1;
                FollowingLineColor = Color.FromHex("#D5D5D5");
                App.FirebaseAnalytic.TrackEvent(EventName.HOMEPAGE, EventKey.USER_ACTION, "LATEST_TAB_CLICK");
            }
            else
            {
                FollowingTextColor = Color.FromHex("#4A4A4A");
                FollowingLineHeight = 3;
                FollowingLineColor = Color.FromHex("#EE582E");

                LatestTextColor = Color.FromHex("#D5D5D5");
                LatestLineHeight = 1;
                LatestLineColor = Color.FromHex("#D5D5D5");
                App.FirebaseAnalytic.TrackEvent(EventName.HOMEPAGE, EventKey.USER_ACTION, "FOLLOWING_TAB_CLICKED");
            }
        }
        #endregion

        #region Properties
        public bool IsLatest
        {
            get => _IsLatest;
            set => SetProperty(ref _IsLatest, value);
        }

        public bool IsFollowing
        {
            get => _IsFollowing;
            set => SetProperty(ref _IsFollowing, value);
        }

        public bool IsHeaderVisible
        {
            get => _IsHeaderVisible;
            set => SetProperty(ref _IsHeaderVisible, value);
        }

        public int TotalRecords
        {
            get => _TotalRecords;
            set => SetProperty(ref _TotalRecords, value);
        }

        public int FollowingTotalRecords
        {
            get => _FollowingTotalRecords;
            set => SetProperty(ref _FollowingTotalRecords, value);
        }

        public LatestNews FirstPost
        {
            get => _FirstPost;
            set => SetProperty(ref _FirstPost, value);
        }

        /// <summary>
        /// Replaced by a new instance on first loads, but refilled in place with Clear and AddRange
        /// for later pages, so bindings see both kinds of change.
        /// </summary>
        public ObservableRangeCollection<LatestNews> Items
        {
            get => _Items;
            set => SetProperty(ref _Items, value);
        }

        /// <summary>
        /// Replaced by GetFollowingPosts on a non-empty first load, and refilled in place for later
        /// pages.
        /// </summary>
        public ObservableRangeCollection<LatestNews> FollowingItems
        {
            get => _FollowingItems;
            set => SetProperty(ref _FollowingItems, value);
        }

        public bool IsLatestLoading
        {
            get => _IsLatestLoading;
            set => SetProperty(ref _IsLatestLoading, value);
        }

        public bool IsFollowingLoading
        {
            get => _IsFollowingLoading;
            set => SetProperty(ref _IsFollowingLoading, value);
        }

        public Color LatestTextColor
        {
            get => _LatestTextColor;
            set => SetProperty(ref _LatestTextColor, value);
        }

        public Color FollowingTextColor
        {
            get => _FollowingTextColor;
            set => SetProperty(ref _FollowingTextColor, value);
        }

        public double LatestLineHeight
        {
            get => _LatestLineHeight;
            set => SetProperty(ref _LatestLineHeight, value);
        }

        public double FollowingLineHeight
        {
            get => _FollowingLineHeight;
            set => SetProperty(ref _FollowingLineHeight, value);
        }

        public Color LatestLineColor
        {
            get => _LatestLineColor;
            set => SetProperty(ref _LatestLineColor, value);
        }

        public Color FollowingLineColor
        {
            get => _FollowingLineColor;
            set => SetProperty(ref _FollowingLineColor, value);
        }

        public bool IsFollowingBusy
        {
            get => _IsFollowingBusy;
            set => SetProperty(ref _IsFollowingBusy, value);
        }


        public bool IsLatestIndicatorShow
        {
            get => _IsLatestIndicatorShow;
            set => SetProperty(ref _IsLatestIndicatorShow, value);
        }

        public bool IsFollowingIndicatorShow
        {
            get => _IsFollowingIndicatorShow;
            set => SetProperty(ref _IsFollowingIndicatorShow, value);
        }
        #endregion

        #region ICommand Implementations
        ICommand _LastTappedItemCommand;
        /// <summary>
        /// Opens the detail page for a tapped list item. Routing uses the category id taken from
        /// RawCategories: image categories get a one-item collection with index 0 and count 1, one
        /// category opens NewsDetailPage in its special mode, and all others open NewsDetailPage
        /// with the category id.
        /// </summary>
        public ICommand LastTappedItemCommand
        {
            get
            {
                if (_LastTappedItemCommand != null)
                {
                    return _LastTappedItemCommand;
                }

                _LastTappedItemCommand = new Command(obj =>
                {
                    // Parameters that are not a LatestNews are ignored.
                    if (obj is LatestNews post && post != null)
                    {
                        var postId = post.News.NewsId;
                        // The side menu is hidden before the page is pushed, so the detail page
                        // does not open under it.
                        App.HomePage.HideMenu();
                        int categoryId = ParseHelper.CategoryToCategoryId(post.News.RawCategories);
                        // The category constants are parsed to int on each tap before the
                        // comparison.
                        if (categoryId == int.Parse(Constants.TheWorksCategories))
                        {
                            _ = App.HomePage.Navigation.PushAsync(new NewsDetailPage(post.News, true));
                        }
                        else if (categoryId == int.Parse(Constants.ShareableImagesCategories))
                        {
                            ObservableRangeCollection<NewsTable> tempCollection = new ObservableRangeCollection<NewsTable>();
                            tempCollection.Add(post.News);
                            _ = App.HomePage.Navigation.PushAsync(new ShareableImagesDetailPage(tempCollection, 0, 1));
                        }
                        else if (categoryId == int.Parse(Constants.LockScreensCategories))
                        {
                            ObservableRangeCollection<NewsTable> tempCollection = new ObservableRangeCollection<NewsTable>();
                            tempCollection.Add(post.News);
                            _ = App.HomePage.Navigation.PushAsync(new LockscreensDetailPage(tempCollection, 0, 1));
                        }
                        else
                        {
                            // The category id is passed on, so the detail page knows which
                            // category the post came from.
                            _ = App.HomePage.Navigation.PushAsync(new NewsDetailPage(
                                post.News, false, 0, categoryId));
                        }
                    }
                });

                return _LastTappedItemCommand;
            }
        }

        ICommand _GoToProfileCommand;
        /// <summary>
        /// Logged-in users get the side menu switched to the profile view, reusing the existing one
        /// when there is one. Other users get an alert. The analytics event is recorded in both
        /// cases.
        /// </summary>
        public ICommand GoToProfileCommand => _GoToProfileCommand ??
                (_GoToProfileCommand = new Command<object>(async obj =>
                {
                    if (App.Current.IsLogin)
                    {
                        var profileView = App.HomePage.SideMenu.ProfileView ?? new ProfileView();
                        App.HomePage.SideMenu.ChangeLayout(profileView, "");
                    }
                    else
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync("Please login first to follow categories");
                    }
                    App.FirebaseAnalytic.TrackEvent(EventName.HOMEPAGE, EventKey.USER_ACTION, "SELECT_CATEGORIES_BUTTON_CLICK");
                }));

        ICommand _FirstPostTappedCommand;
        /// <summary>
        /// Same category routing as LastTappedItemCommand, but it always acts on FirstPost and
        /// ignores the command parameter.
        /// </summary>
        public ICommand FirstPostTappedCommand => _FirstPostTappedCommand ??
                (_FirstPostTappedCommand = new Command<object>((obj) =>
                {
                    // Nothing opens before a non-empty load has set FirstPost.
                    if (FirstPost == null)
                        return;
                    App.HomePage.HideMenu();
                    // FirstPost comes from the first post of a Latest load, so its category can be
                    // any of the routed kinds.
                    int categoryId = ParseHelper.CategoryToCategoryId(FirstPost.News.RawCategories);
                    if (categoryId == int.Parse(Constants.TheWorksCategories))
                    {
                        _ = App.HomePage.Navigation.PushAsync(new NewsDetailPage(FirstPost.News, true));
                    }
                    else if (categoryId == int.Parse(Constants.ShareableImagesCategories))
                    {
                        ObservableRangeCollection<NewsTable> tempCollection = new ObservableRangeCollection<NewsTable>();
                        tempCollection.Add(FirstPost.News);
                        _ = App.HomePage.Navigation.PushAsync(new ShareableImagesDetailPage(tempCollection, 0, 1));
                    }
                    else if (categoryId == int.Parse(Constants.LockScreensCategories))
                    {
                        ObservableRangeCollection<NewsTable> tempCollection = new ObservableRangeCollection<NewsTable>();
                        tempCollection.Add(FirstPost.News);
                        _ = App.HomePage.Navigation.PushAsync(new LockscreensDetailPage(tempCollection, 0, 1));
                    }
                    else
                    {
                        _ = App.HomePage.Navigation.PushAsync(new NewsDetailPage(FirstPost.News, false, 0, categoryId));
                    }
                }));

        ICommand _LoadMore;
        /// <summary>
        /// Loads the next Latest page with a fixed page size of 10, whatever size the first load
        /// used. It does nothing before a first load has filled Items.
        /// </summary>
        public ICommand LoadMore => _LoadMore ??
            (_LoadMore = new Command<object>(async obj =>
            {
                if (Items == null || Items.Count == 0)
                {
                    return;
                }

                // Waits for a running first load or page fetch to finish, so the page counter is
                // not advanced under it.
                while (_IsLoadingRemoteLatest)
                {
                    await Task.Delay(100);
                }

                App.FirebaseAnalytic.TrackEvent(EventName.ARCHIVE, EventKey.LOAD_MORE_POSTS, "HOMEPAGE");
                IsLatestLoading = true;
                // Advanced before the request and rolled back if the request fails, so that page
                // is asked for again next time.
                _CurrentPageLatest += 1;
                try
                {
                    // Passing false keeps the current collection and FirstPost, and appends only
                    // posts that are not yet present.
                    await GetRemotePosts(10, false);
                }
                catch (Exception)
                {
                    _CurrentPageLatest -= 1;
                    // GetRemotePosts leaves its flag set when it throws, so it is reset here;
                    // otherwise later LoadMore calls would poll forever.
                    _IsLoadingRemoteLatest = false;
                }
                IsLatestLoading = false;
            }));

        readonly ICommand _FollowingLoadMore;
        /// <summary>
        /// Exposes the command created in the constructor, which runs LoadMoreFollowing.
        /// </summary>
        public ICommand FollowingLoadMore => _FollowingLoadMore;

        ICommand _LatestTapped;
        /// <summary>
        /// Selects the Latest tab through ChangeState.
        /// </summary>
        public ICommand LatestTapped => _LatestTapped ??
            (_LatestTapped = new Command<object>(obj =>
            {
                ChangeState(true);
            }));

        ICommand _FollowingTapped;
        /// <summary>
        /// Selects the Following tab through ChangeState.
        /// </summary>
        public ICommand FollowingTapped => _FollowingTapped ??
            (_FollowingTapped = new Command<object>(obj =>
            {
                ChangeState(false);
            }));
        
        #endregion
    }
}
