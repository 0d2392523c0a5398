/*
 * Loads and pages the posts of one subcategory for SubcategoryView. GetPosts(Subcategory) resets
 * state for the new topic and runs the private GetPosts, which fetches page 1 through
 * PostService.GetAllPosts, shows it, and then awaits GetRemotePosts(true) for the same page
 * through GetRemoteAllPosts. LoadMore later raises _CurrentPage and calls GetRemotePosts(false).
 * Both paths skip posts whose NewsId is already in Items and merge through UpdateNewsItem, which
 * keeps Items sorted newest first. The topic counter, the page number, the two loading flags and
 * the two cancellation sources are shared across these calls.
 */
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using TelleRo.Tables;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class SubcategoryViewModel : BaseViewModel
    {
        /// <summary>
        /// One-based page number sent to both service calls. It is reset to 1 on each topic change
        /// and raised by LoadMore.
        /// </summary>
        private int _CurrentPage = 1;
        /// <summary>
        /// True while GetRemotePosts runs. LoadMore waits until it clears.
        /// </summary>
        private bool _IsLoadingRemote;
        /// <summary>
        /// True during the first fetch in the private GetPosts. It is cleared before the remote
        /// fetch starts.
        /// </summary>
        private bool _IsLoadingVisible;
        /// <summary>
        /// Paired with _CounterRemoteCallsFinished so only the latest topic's first remote load
        /// updates the list. With topics A then B chosen quickly, the counter is 2; A's remote call
        /// records the topic it started for, 1, as finished, so its results are dropped whenever
        /// it ends.
        /// </summary>
        private int _CounterTopicsChanged;
        private int _CounterRemoteCallsFinished;
        private Subcategory _SelectedSubcategory;
        private SubcategoryView _View;
        /// <summary>
        /// Checked throughout GetRemotePosts. Once it is cancelled, the next check throws and the
        /// catch installs a fresh source.
        /// </summary>
        private CancellationTokenSource _CancellationToken;
        /// <summary>
        /// Plays the same role as _CancellationToken for the first fetch in the private GetPosts.
        /// </summary>
        private CancellationTokenSource _CancellationTokenVisible;
        private readonly PostService _PostService;

        public SubcategoryViewModel(SubcategoryView view)
        {
            _PostService = new PostService();
            _View = view;
            _CancellationToken = new CancellationTokenSource();
            _CancellationTokenVisible = new CancellationTokenSource();
        }

        #region -- Networking --

        /// <summary>
        /// Runs the first load for the current topic. The GetAllPosts page is merged into Items,
        /// and then the remote page is awaited. A null Items marks the first batch of a topic,
        /// which is the only time TotalRecords is taken from this call.
        /// </summary>
        private async Task GetPosts()
        {
            _IsLoadingVisible = true;

            try
            {
                // A cancelled source throws OperationCanceledException here. The catch below
                // replaces the source, so the next load starts uncancelled.
                if (_CancellationTokenVisible.IsCancellationRequested)
                {
                    _CancellationTokenVisible.Token.ThrowIfCancellationRequested();
                    _CancellationTokenVisible = new CancellationTokenSource();
                }

                var (posts, totalRecords) = await _PostService.GetAllPosts(_SelectedSubcategory.CategoryId, _CurrentPage);

                if (posts != null && posts.Any())
                {
                    if (Items == null)
                    {
                        TotalRecords = totalRecords;
                        Items = new ObservableRangeCollection<LatestNews>();
                    }
                    List<LatestNews> newList = new List<LatestNews>();
                    foreach (var post in posts)
                    {
                        if (_CancellationTokenVisible.IsCancellationRequested)
                        {
                            _CancellationTokenVisible.Token.ThrowIfCancellationRequested();
                            _CancellationTokenVisible = new CancellationTokenSource();
                        }

                        // Skips posts that are already listed, matched by NewsId. Items is scanned
                        // once for each incoming post.
                        if (Items?.FirstOrDefault(x => x.News.NewsId == post.NewsId) == null)
                        {
                            // With a comma-separated CategoryId, the label comes from each post's
                            // own RawCategories. A single id is parsed and used as an index into
                            // Constants.AllSubcategories, so "5" labels every post with
                            // AllSubcategories[5].
                            LatestNews latestNews = new LatestNews
                            {
                                News = post,
                                BackgroundColor = ParseHelper.CategoryToBackground(0),
                                Category = _SelectedSubcategory.CategoryId.Contains(',')
                                        ? ParseHelper.CategoryToCategoryName(post.RawCategories, true)
                                        : Constants.AllSubcategories[Int32.Parse(_SelectedSubcategory.CategoryId)],
                            };

                            newList.Add(latestNews);
                        }
                    }

                    if (_CancellationTokenVisible.IsCancellationRequested)
                    {
                        _CancellationTokenVisible.Token.ThrowIfCancellationRequested();
                        _CancellationTokenVisible = new CancellationTokenSource();
                    }

                    UpdateNewsItem(newList);
                }

                // Cleared before the remote fetch, so during that fetch LoadMore waits only on
                // _IsLoadingRemote.
                _IsLoadingVisible = false;

                // Awaited so that IsBusy, set by the public overload, stays true until the remote
                // page has also been handled.
                await GetRemotePosts(true);
            }
            catch (OperationCanceledException)
            {
                _CancellationTokenVisible = new CancellationTokenSource();
            }
            catch (Exception e)
            {
                // ignored
            }
            finally
            {
                _IsLoadingVisible = false;
            }
        }

        /// <summary>
        /// Entry point for choosing a topic. Raising _CounterTopicsChanged makes any older
        /// first-load remote call discard its results. Paging is reset, and Items is set to null so
        /// the bound list empties and the next fetch starts a fresh collection.
        /// </summary>
        public async Task GetPosts(Subcategory subcategory)
        {
            try
            {
                _CounterTopicsChanged++;
                _CurrentPage = 1;
                _SelectedSubcategory = subcategory;
                CategoryTitle = subcategory.Name;
                IsBusy = true;

                Items = null;

                await GetPosts();
            }
            catch (OperationCanceledException)
            {
                // Both sources are replaced after a cancellation so that later loads are not
                // cancelled immediately.
                _CancellationToken = new CancellationTokenSource();
                _CancellationTokenVisible = new CancellationTokenSource();
            }
            catch (Exception e)
            {
                // ignored
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Fetches _CurrentPage from GetRemoteAllPosts and merges the new posts into Items.
        /// isFirstLoad is true for the call made by the first topic load and false for calls from
        /// LoadMore. Every non-empty remote page overwrites TotalRecords.
        /// </summary>
        public async Task GetRemotePosts(bool isFirstLoad)
        {
            // Captured before the await so the result can be matched to the topic it was requested
            // for.
            var topic = _CounterTopicsChanged;
            _IsLoadingRemote = true;
            try
            {
                if (_CancellationToken.IsCancellationRequested)
                {
                    _CancellationToken.Token.ThrowIfCancellationRequested();
                    _CancellationToken = new CancellationTokenSource();
                }

                var (posts, totalRecords) = await _PostService.GetRemoteAllPosts(_SelectedSubcategory.CategoryId, _CurrentPage);

                // A null or empty page changes nothing. After LoadMore, the page number stays
                // advanced.
                if (posts != null && posts.Any())
                {
                    TotalRecords = totalRecords;
                    List<LatestNews> newList = new List<LatestNews>();
                    foreach (var post in posts)
                    {
                        if (_CancellationToken.IsCancellationRequested)
                        {
                            _CancellationToken.Token.ThrowIfCancellationRequested();
                            _CancellationToken = new CancellationTokenSource();
                        }

                        if (Items?.FirstOrDefault(x => x.News.NewsId == post.NewsId) == null)
                        {
                            LatestNews latestNews = new LatestNews
                            {
                                News = post,
                                BackgroundColor = ParseHelper.CategoryToBackground(0),
                                Category = _SelectedSubcategory.CategoryId.Contains(',')
                                                ? ParseHelper.CategoryToCategoryName(post.RawCategories, true)
                                                : Constants.AllSubcategories[Int32.Parse(_SelectedSubcategory.CategoryId)],
                            };

                            newList.Add(latestNews);
                        }
                    }

                    if (_CancellationToken.IsCancellationRequested)
                    {
                        _CancellationToken.Token.ThrowIfCancellationRequested();
                        _CancellationToken = new CancellationTokenSource();
                    }

                    // Creates the collection when the first fetch returned nothing, because
                    // UpdateNewsItem calls Items.Clear and needs a non-null Items.
                    if (Items == null)
                    {
                        Items = new ObservableRangeCollection<LatestNews>();
                    }

                    if (isFirstLoad)
                    {
                        _CounterRemoteCallsFinished = topic;

                        if (_CounterTopicsChanged == _CounterRemoteCallsFinished)
                        {
                            UpdateNewsItem(newList);
                        }
                    }
                    else
                    {
                        // Pages loaded by LoadMore are merged without the topic check.
                        UpdateNewsItem(newList);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                _CancellationToken = new CancellationTokenSource();
            }
            catch (Exception e)
            {
                // A failed later page is asked for again on the next LoadMore.
                if (!isFirstLoad)
                    _CurrentPage--;
            }
            finally
            {
                _IsLoadingRemote = false;
            }
        }

        /// <summary>
        /// Merges by rebuilding the whole list: the existing items plus the new ones, sorted by
        /// PublishedDate descending, then Clear and AddRange. For example, items dated 10 and 8
        /// plus a new item dated 9 come back as 10, 9, 8. Items must be non-null here, and both
        /// callers create it first.
        /// </summary>
        private void UpdateNewsItem(IEnumerable<LatestNews> items)
        {
            List<LatestNews> newList = Items?.ToList() ?? new List<LatestNews>();
            newList.AddRange(items);
            newList = newList.OrderByDescending(x => x.News.PublishedDate).ToList();
            Items.Clear();
            Items.AddRange(newList);
        }

        #endregion -- Networking --

        #region -- Public Properties

        public int TotalRecords
        {
            get => _TotalRecords;
            set => SetProperty(ref _TotalRecords, value);
        }

        private int _TotalRecords;

        public ObservableRangeCollection<LatestNews> Items
        {
            get => _Items;
            set => SetProperty(ref _Items, value);
        }

        private ObservableRangeCollection<LatestNews> _Items;

        public bool IsLoading
        {
            get => _IsLoading;
            set => SetProperty(ref _IsLoading, value);
        }

        private bool _IsLoading;

        public string CategoryTitle
        {
            get => _CategoryTitle;
            set => SetProperty(ref _CategoryTitle, value);
        }

        private string _CategoryTitle;

        /// <summary>
        /// Ignores parameters that are not LatestNews. The last NewsDetailPage argument is 0 for a
        /// comma-separated CategoryId and the parsed id otherwise.
        /// </summary>
        public ICommand LastTappedItemCommand => _LastTappedItemCommand ?? (_LastTappedItemCommand =
                                                     new Command(obj =>
                                                     {
                                                         LatestNews news = obj as LatestNews;

                                                         if (news != null)
                                                         {
                                                             App.HomePage.HideMenu();
                                                             App.HomePage.Navigation.PushAsync(new NewsDetailPage(news.News, false, 0,
                                                                 _SelectedSubcategory.CategoryId.Contains(',') ? 0 : Int32.Parse(_SelectedSubcategory.CategoryId)));
                                                         }
                                                     }));


        private ICommand _LastTappedItemCommand;

        /// <summary>
        /// Does nothing until a first page is in Items. It polls every 100 ms until neither load is
        /// running, so page requests do not overlap, then advances the page and fetches it.
        /// </summary>
        public ICommand LoadMore => _LoadMore ?? (_LoadMore =
                                        new Command(
                                            async (obj) =>
                                            {
                                                if (Items == null || !Items.Any())
                                                    return;

                                                while (_IsLoadingRemote || _IsLoadingVisible)
                                                    await Task.Delay(100);

                                                IsLoading = true;

                                                _CurrentPage++;

                                                await GetRemotePosts(false);

                                                IsLoading = false;
                                                // Logged after every call that passes the empty
                                                // check, whether or not the fetch succeeded, since
                                                // GetRemotePosts catches its own exceptions.
                                                App.FirebaseAnalytic.TrackEvent(EventName.ARCHIVE, EventKey.LOAD_MORE_POSTS, "TOPICS - " + this.CategoryTitle);
                                            }));


        private ICommand _LoadMore;

        #endregion -- Public Properties
    }
}
