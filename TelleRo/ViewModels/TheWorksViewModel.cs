/*
 * Loads a paged list of posts for one set of categories and appends more pages on demand. GetPosts
 * shows the first call's page at once, then GetRemotePosts replaces the list with the remote page,
 * which becomes the base for later pages. LoadMore waits for any running load by polling
 * _IsLoadingRemote every 100 ms, advances the page, and appends the remote results while skipping
 * posts whose NewsId is already listed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Tables;
using TelleRo.Views;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class TheWorksViewModel:BaseViewModel
    {
        private readonly string _Categories;
        private int _CurrentPage = 1;
        private readonly PostService _PostService = new PostService();
        private bool _IsLoadingRemote;
        private int _TotalRecords;
        private ObservableRangeCollection<NewsTable> _Items;
        private bool _IsLoading;
        private ICommand _LastTappedItemCommand;
        private ICommand _LoadMore;

        public TheWorksViewModel(string categories)
        {
            IsBusy = true;
            _Categories = categories;
        }

        public async Task GetPosts()
        {
            try
            {
                // The flag is held through both calls and released after the catch, so LoadMore
                // cannot start while the first load runs.
                _IsLoadingRemote = true;
                var results = await _PostService.GetAllPosts(_Categories, _CurrentPage, 10);
                if (results.Item1 != null && results.Item1.Any())
                {
                    if (Items == null)
                    {
                        TotalRecords = results.Item2;
                        
                        Items = new ObservableRangeCollection<NewsTable>();
                    }

                    List<NewsTable> displayItems = new List<NewsTable>();
                    results.Item1.ForEach(displayItems.Add);
                    Items.AddRange(displayItems, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                    // IsBusy is cleared before the remote call, so the first call's items show
                    // while the remote page loads. In the empty branch the busy state lasts until
                    // the remote call ends.
                    IsBusy = false;
                    await GetRemotePosts(true);
                }
                else
                {
                    await GetRemotePosts(true);
                    IsBusy = false;
                }
            }
            catch (Exception)
            {
                IsBusy = false;
                await App.HomePage.DisplayAlert("Error", "Load failed", "OK");
            }

            _IsLoadingRemote = false;
        }

        private async Task GetRemotePosts(bool isFirstLoad = false)
        {
            try
            {
                _IsLoadingRemote = true;
                var results = await _PostService.GetRemoteAllPosts(_Categories, _CurrentPage, 10);
                if (results.Item1 != null && results.Item1.Any())
                {
                    // TotalRecords is refreshed on every remote page, including each LoadMore
                    // page.
                    TotalRecords = results.Item2;
                    if (isFirstLoad)
                    {
                        // Only the first load replaces the collection, dropping the first call's
                        // items. LoadMore passes false and appends.
                        Items = new ObservableRangeCollection<NewsTable>();
                    }

                    List<NewsTable> displayItems=new List<NewsTable>();
                    foreach (var post in results.Item1)
                    {

                        // A post whose NewsId is already in Items is skipped. For example, if a
                        // new page repeats a post that is already listed, only the other posts are
                        // added.
                        if (Items.FirstOrDefault(x => x.NewsId == post.NewsId) == null)
                        {
                            displayItems.Add(post);
                        }

                    }
                    Items.AddRange(displayItems,System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                }

                _IsLoadingRemote = false;
            }
            catch
            {
               _IsLoadingRemote = false;
               await App.HomePage.DisplayAlert("Error", "Load failed", "OK");
            }
        }

        public int TotalRecords
        {
            get => _TotalRecords;
            set => SetProperty(ref _TotalRecords, value);
        }

        public ObservableRangeCollection<NewsTable> Items
        {
            get => _Items;
            set => SetProperty(ref _Items, value);
        }
        public bool IsLoading
        {
            get => _IsLoading;
            set => SetProperty(ref _IsLoading, value);
        }
        public ICommand LastTappedItemCommand =>
        _LastTappedItemCommand ??= new Command((obj) =>
        {
            NewsTable article = obj as NewsTable;
            if (article != null)
            {
                try
                {
                    // The category id must parse as one integer. PushAsync is not awaited, so the
                    // catch only sees exceptions thrown before it returns, such as a failed parse.
                    App.HomePage.Navigation.PushAsync(new NewsDetailPage(article, true, 0,
                        int.Parse(Constants.TheWorksCategories)));
                }
                catch (Exception)
                {
                }
            }
        });

        public ICommand LoadMore =>
            _LoadMore ??= new Command(async (obj) =>
            {
                while (_IsLoadingRemote)
                {
                    await Task.Delay(100);
                }

                IsLoading = true;
                // The page number advances before the request and is not rolled back if the
                // request fails.
                _CurrentPage++;
                await GetRemotePosts();
                IsLoading = false;
                App.FirebaseAnalytic.TrackEvent(EventName.ARCHIVE, EventKey.LOAD_MORE_POSTS, "THE WORKS");
            });
    }
}
