/*
 * Builds a paged article list for one category filter: GetPosts first shows locally stored posts,
 * then replaces them with the server's first page, and the LoadMore command adds further server
 * pages. The first entry of the first batch is lifted out as FirstPost and kept out of Items, and
 * every batch is de-duplicated by NewsId against what is shown and re-sorted by PublishedDate,
 * newest first. A shared _IsLoadingRemote flag lets LoadMore wait until an ongoing fetch ends, and
 * _CurrentPage is shared between the first load and later pages.
 */
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Tables;
using TelleRo.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class NewsViewModel : BaseViewModel
    {
        private readonly PostService _PostService = new PostService();
        /// <summary>
        /// Comma-separated category ids; LoadMore parses the first one as an integer for analytics.
        /// </summary>
        private readonly string _Categories;

        private INavigation _Navigation;

        /// <summary>
        /// True while GetPosts or GetRemotePosts is running; LoadMore polls it before fetching.
        /// </summary>
        private bool _IsLoadingRemote;

        //for the visibility of the header information of the page to avoid partial data loading to the page
        private bool _IsHeaderVisible; 
        public bool IsHeaderVisible { get => _IsHeaderVisible; set => SetProperty(ref _IsHeaderVisible, value); }

        private int _TotalRecords = 0;

        public int TotalRecords { get => _TotalRecords; set => SetProperty(ref _TotalRecords, value); }

        /// <summary>
        /// Starts at 1; LoadMore increments it and GetRemotePosts rolls it back after a failed
        /// later page.
        /// </summary>
        private int _CurrentPage = 1;

        private ObservableRangeCollection<NewsTable> _Items;

        public ObservableRangeCollection<NewsTable> Items { get => _Items; set => SetProperty(ref _Items, value); }

        /// <summary>
        /// Lead post shown apart from the list; it is filtered out of every batch added to Items.
        /// </summary>
        private NewsTable _FirstPost;

        public NewsTable FirstPost { get => _FirstPost; set => SetProperty(ref _FirstPost, value); }

        private bool _IsLoading;

        public bool IsLoading { get => _IsLoading; set => SetProperty(ref _IsLoading, value); }

        private ICommand _LastTappedItemCommand;

        private ICommand _FirstPostTappedCommand;

        private ICommand _LoadMore;

        /// <summary>
        /// IsBusy starts true and is cleared only once the first data, or an error, arrives.
        /// </summary>
        public NewsViewModel(INavigation navigation, string categories)
        {
            IsHeaderVisible = false;
            IsBusy = true;

            _Categories = categories;

            _Navigation = navigation;
        }

        /// <summary>
        /// Loads the cached page first for a quick display, then refreshes from the server with the
        /// same page size.
        /// </summary>
        public async Task GetPosts(int perPage)
        {
            try
            {
                _IsLoadingRemote = true;

                // get posts from database
                var list = await _PostService.GetAllPosts(_Categories, _CurrentPage, perPage);

                if (list.Item1 != null && list.Item1.Any())
                {
                    // Items is null only on the very first load, so only then do the total and
                    // FirstPost come from cached data.
                    if (Items == null)
                    {
                        TotalRecords = list.Item2;

                        Items = new ObservableRangeCollection<NewsTable>();
                        FirstPost = list.Item1.FirstOrDefault();

                        // Removes the lead post so it appears only as FirstPost.
                        list.Item1.RemoveAt(0);
                    }

                    // assign the data to the list
                    List<NewsTable> listData = new List<NewsTable>();

                    foreach (NewsTable post in list.Item1)
                    {
                        // Skips posts already in Items or equal to FirstPost; with Items holding
                        // ids 5 and 4 and FirstPost id 6, incoming ids 6, 4 and 3 add only 3.
                        if (Items is null || !(Items.FirstOrDefault(x => x.NewsId == post.NewsId) is NewsTable))
                            // the item is not duplicated
                            if (FirstPost is null || post.NewsId != FirstPost.NewsId)
                                // the item is not the first post ==> add to list
                                listData.Add(post);
                    }

                    var dataList = Items?.ToList();
                    if (dataList == null)
                        dataList = new List<NewsTable>();

                    dataList.AddRange(listData);
                    // Merged posts are re-sorted so a later page's posts fall into date order with
                    // those already shown.
                    dataList = dataList.OrderByDescending(x => x.PublishedDate).ToList();

                    // Replaces the contents rather than the collection, so the bound list keeps
                    // the same instance.
                    Items.Clear();
                    Items.AddRange(dataList);

                    // Cached posts are shown before the server refresh, so the page is usable
                    // while the request runs.
                    IsBusy = false;
                    IsHeaderVisible = true;

                    await GetRemotePosts(perPage, true);
                }
                else
                {
                    // No cached posts: the spinner stays on until the server answers.
                    await GetRemotePosts(perPage, true);
                    IsBusy = false;
                    IsHeaderVisible = true;
                }

                _IsLoadingRemote = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
                await App.HomePage.DisplayAlert("Error", "Load failed", "OK");

                _IsLoadingRemote = false;
            }
        }

        /// <summary>
        /// Fetches the current page from the server and merges it into Items; with isFirstLoad it
        /// rebuilds Items and takes FirstPost from the server result instead.
        /// </summary>
        private async Task GetRemotePosts(int perPage, bool isFirstLoad = false)
        {
            try
            {
                _IsLoadingRemote = true;

                // get remote posts from server
                var listRemote = await _PostService.GetRemoteAllPosts(_Categories, _CurrentPage, perPage);

                if (listRemote.Item1 != null && listRemote.Item1.Any())
                {
                    // The server total overrides the cached total whenever the server returns
                    // posts.
                    TotalRecords = listRemote.Item2;

                    if (isFirstLoad)
                    {
                        // A new collection here discards the cached posts, so the list reflects
                        // the server only.
                        Items = new ObservableRangeCollection<NewsTable>();
                        FirstPost = listRemote.Item1.FirstOrDefault();
                        listRemote.Item1.RemoveAt(0);
                    }

                    // assign the data to the list
                    List<NewsTable> listData = new List<NewsTable>();

                    foreach (NewsTable post in listRemote.Item1)
                    {
                        if (Items is null || !(Items.FirstOrDefault(x => x.NewsId == post.NewsId) is NewsTable))
                            // the item is not duplicated
                            if (FirstPost is null || post.NewsId != FirstPost.NewsId)
                                // the item is not the first post ==> add to list                            
                                listData.Add(post);
                    }

                    // Copies the current items, appends the new ones and sorts the whole set
                    // before writing it back.
                    var items = Items.ToList();
                    items.AddRange(listData);

                    items = items.OrderByDescending(x => x.PublishedDate).ToList();

                    Items.Clear();
                    Items.AddRange(items);
                }

                _IsLoadingRemote = false;
            }
            catch (Exception ex)
            {
                _IsLoadingRemote = false;
                // A failed later page is asked for again on the next LoadMore.
                if (!isFirstLoad)
                    _CurrentPage--;
            }
        }


        #region Commands
        public ICommand LastTappedItemCommand
        {
            get => _LastTappedItemCommand ?? (_LastTappedItemCommand = new Command((obj) =>
            {
                // Taps carrying anything other than a NewsTable are ignored.
                NewsTable post = obj as NewsTable;
                if (post != null)
                    App.HomePage.Navigation.PushAsync(new NewsDetailPage(post));
            }));
        }

        public ICommand FirstPostTappedCommand
        {
            get => _FirstPostTappedCommand ?? (_FirstPostTappedCommand = new Command(() =>
            {
                // Opens the lead post on the home page's navigation stack.
                App.HomePage.Navigation.PushAsync(new NewsDetailPage(_FirstPost));
            }));
        }

        public ICommand LoadMore
        {
            get => _LoadMore ?? (_LoadMore = new Command(async obj =>
            {
                // Nothing loaded yet means no first page to continue from, so paging does not
                // start.
                if (Items is null || !Items.Any())
                    return;

                // wait if remote load is on-going
                while (_IsLoadingRemote)
                    await Task.Delay(100);

                // load more records
                IsLoading = true;
                // The page number advances before the fetch; a failed fetch rolls it back.
                _CurrentPage++;
                // Later pages always use a page size of 10, whatever size GetPosts was given.
                await GetRemotePosts(10);
                IsLoading = false;

                // Logs the name of the first category id, or HOMEPAGE when no name is found.
                string category = ParseHelper.CategoryToCategoryName(int.Parse(_Categories.Split(',').FirstOrDefault()));
                App.FirebaseAnalytic.TrackEvent(EventName.ARCHIVE, EventKey.LOAD_MORE_POSTS, category ?? "HOMEPAGE");
            }));
        }
        #endregion
    }
}
