/*
 * Backs the shareable images list. GetPosts shows what GetAllPosts returns at once, then refetches
 * the same page through GetRemotePosts with isFirstLoad, which swaps in a new Items collection
 * holding the remote result. The LoadMore command waits for running fetches, advances _CurrentPage
 * and appends remote posts with unseen NewsIds. Tapping an item opens the detail page with this
 * collection, the tapped index and TotalRecords.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Tables;
using TelleRo.Views;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class ShareableImagesViewModel : BaseViewModel
    {
        private readonly string _Categories;
        private INavigation _Navigation;
        private bool _IsLoadingRemote;
        private int _CurrentPage = 1;
        private bool _IsVisible;
        private readonly PostService _PostService = new PostService();
        private ObservableRangeCollection<NewsTable> _Items;
        private int _TotalRecords;
        private bool _IsLoading;
        private ICommand _LastTappedItemCommand;
        private ICommand _LoadMore;

        /// <summary>
        /// The list stays hidden and busy until GetPosts has data or has finished its remote fetch.
        /// </summary>
        public ShareableImagesViewModel(INavigation navigation, string categories)
        {
            IsVisible = false;
            IsBusy = true;
            _Categories = categories;
            _Navigation = navigation;
        }

        public async Task GetPosts(int perPage)
        {
            try
            {
                this._IsLoadingRemote = true;
                var posts = await _PostService.GetAllPosts(_Categories, _CurrentPage, perPage);
                if (posts.posts != null && posts.posts.Any())
                {
                    // TotalRecords comes from this result only while Items is still null; the
                    // remote pass overwrites it whenever posts arrive.
                    if (Items == null)
                    {
                        this.TotalRecords = posts.count;
                        this.Items = new ObservableRangeCollection<NewsTable>();
                    }

                    var sourceItems = new List<NewsTable>();
                    foreach (var item in posts.posts)
                    {
                        sourceItems.Add(item);
                    }

                    this.Items.AddRange(sourceItems);
                    this.IsBusy = false;
                    this.IsVisible = true;
                    // Runs after the first result is shown, with isFirstLoad true, so the
                    // displayed collection is replaced by the remote page.
                    await GetRemotePosts(perPage, true);
                }
                else
                {
                    // With no first result the view stays busy until the remote fetch returns.
                    await GetRemotePosts(perPage, true);
                    this.IsBusy = false;
                    this.IsVisible = true;
                }
                this._IsLoadingRemote = false;
            }
            catch (Exception ex)
            {

                this.IsBusy = false;
                await App.HomePage.DisplayAlert("Error","Load failed","OK");
                this._IsLoadingRemote = false;
            }


        }

        private async Task GetRemotePosts(int perPage, bool isFirstLoad = false)
        {
            try
            {
                this._IsLoadingRemote = true;
                var posts = await _PostService.GetRemoteAllPosts(_Categories, _CurrentPage, perPage);
                if (posts.posts != null && posts.posts.Any())
                {
                    this.TotalRecords = posts.count;

                    if (isFirstLoad)
                    {
                        this.Items = new ObservableRangeCollection<NewsTable>();
                    }

                    List<NewsTable> sourceItems = new List<NewsTable>();
                    foreach (var post in posts.posts)
                    {
                        // Posts already listed by NewsId are skipped; after a first-load reset the
                        // collection is empty, so all posts are kept.
                        if (this.Items.FirstOrDefault(x => x.NewsId == post.NewsId) == null)
                        {
                            sourceItems.Add(post);
                        }
                    }
                    this.Items.AddRange(sourceItems);

                }
                this._IsLoadingRemote = false;
            }
            catch (Exception ex)
            {
                // Cleared on failure too, so a later LoadMore does not wait in its delay loop.
                this._IsLoadingRemote = false;
                await App.HomePage.DisplayAlert("Error", "Load failed", "OK");
            }
        }

        public bool IsVisible
        {
            get { return _IsVisible; }
            set { SetProperty(ref _IsVisible, value); }
        }

        public ObservableRangeCollection<NewsTable> Items
        {
            get { return _Items; }
            set { SetProperty(ref _Items, value); }
        }

        public int TotalRecords
        {
            get
            {
                return _TotalRecords;
            }
            set
            {
                SetProperty(ref _TotalRecords, value);
            }
        }

        public bool IsLoading
        {
            get { return _IsLoading; }
            set { SetProperty(ref _IsLoading, value); }
        }

        public ICommand LastTappedItemCommand => _LastTappedItemCommand ?? (_LastTappedItemCommand = new Command((obj) =>
        {

            NewsTable item = obj as NewsTable;
            if (item != null)
            {
                // The index becomes the detail carousel's starting position.
                var index = this.Items.IndexOf(item);
                App.HomePage.Navigation.PushAsync(new ShareableImagesDetailPage(this.Items, index, this.TotalRecords));
            }
        }));

        public ICommand LoadMore => _LoadMore ?? (_LoadMore = new Command(async (obj) =>
        {

            // Waits in 100 ms steps for any running fetch; the first call then requests page 2
            // with 10 posts.
            while (_IsLoadingRemote) { await Task.Delay(100); }
            this.IsLoading = true;
            _CurrentPage++;
            await GetRemotePosts(10);
            this.IsLoading = false;
            App.FirebaseAnalytic.TrackEvent(EventName.ARCHIVE, EventKey.LOAD_MORE_POSTS, "SHAREABLE IMAGES");
        }));
    }
}
