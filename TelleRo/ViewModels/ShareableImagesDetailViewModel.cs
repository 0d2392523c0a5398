/*
 * Drives a carousel of shareable images, one item at a time. The items come either from a list the
 * caller hands over or from a single post fetched by id. Further items are paged in from the
 * remote service when the user steps past the last one. The constructor fills Items and sets
 * CurrentPosition, whose setter recomputes the previous and next button visibility and reports the
 * page view to analytics. OnNext either moves the position or calls LoadMore, which waits for any
 * running fetch, advances _CurrentPage and lets GetRemotePosts append only posts whose NewsId is
 * new. The new items are then pushed to the page's carousel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.NativeFeatures;
using TelleRo.Services;
using TelleRo.Tables;
using TelleRo.Views;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class ShareableImagesDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// True while a fetch is in flight; LoadMore polls it so that the page counter only
        /// advances after the previous fetch has cleared it.
        /// </summary>
        private bool _IsLoadingRemote;
        /// <summary>
        /// The page number for the next remote request; LoadMore increments it before fetching, so
        /// the first load-more asks for page 2.
        /// </summary>
        private int _CurrentPage = 1;
        /// <summary>
        /// Turned off once a load-more yields no new items; from then on LoadMore does nothing and
        /// OnNext stops at the last item.
        /// </summary>
        private bool _CanLoadMore = true;
        private ShareableImagesDetailPage _Page;
        /// <summary>
        /// Holds only the items appended by the latest GetRemotePosts, after duplicates are
        /// dropped; OnNext hands this list to the page's carousel.
        /// </summary>
        private List<NewsTable> _addedItems;
        private bool _IsNextVisible = true;
        private bool _IsPrevVisible = true;
        private int _TotalPosts;
        private readonly PostService _PostService = new PostService();
        /// <summary>
        /// Non-zero when the page opens on one specific post; it triggers LoadPost and makes the
        /// analytics source read "push notifications" instead of "direct".
        /// </summary>
        private int _PostId;
        private bool _IsEnabled;
        private int _CurrentPosition;
        private int _TotalRecords;
        private ObservableRangeCollection<NewsTable> _Items = new ObservableRangeCollection<NewsTable>();
        private ICommand _OnNext;
        private ICommand _OnPrev;
        private ICommand _ShareLink;

        public ShareableImagesDetailViewModel(ObservableRangeCollection<NewsTable> items, ShareableImagesDetailPage page, int position, int totalPosts, int postId = 0)
        {
            _PostId = postId;
            // LoadPost starts without being awaited, so the constructor returns first and Items is
            // cleared and refilled with the fetched post later.
            if (postId != 0 && items.Count == 1)
            {
                LoadPost(postId);
            }
            else
            {
                // Each handed-over item has its Excerpt rebuilt from Content in place before it is
                // added to this view model's own Items collection.
                foreach (var item in items)
                {
                    //We needed to sanitize the content, so that content displayed is clean
                    item.Excerpt = ParseHelper.ReplaceBRTag(item.Content);
                    item.Excerpt = ParseHelper.CleanHtmlTagOnly(item.Excerpt);
                    // Puts the "Artwork by" credit on its own line. Two over-long line break runs
                    // are cut down to "\r\n\r\n", and when no "\n\n" precedes the credit, a line
                    // break is inserted before each occurrence. Example: "text\r\n\r\n\nArtwork by
                    // X" becomes "text\r\n\r\nArtwork by X", and "text Artwork by X" becomes "text
                    // \r\nArtwork by X".
                    if (Regex.IsMatch(item.Excerpt, @"\n\r\n\r\n\nArtwork by\b"))
                    {
                        item.Excerpt = item.Excerpt.Replace("\n\r\n\r\n\nArtwork by", "\r\n\r\nArtwork by");
                    }
                    else if (Regex.IsMatch(item.Excerpt, @"\r\n\r\n\nArtwork by\b"))
                    {
                        item.Excerpt = item.Excerpt.Replace("\r\n\r\n\nArtwork by", "\r\n\r\nArtwork by");
                    }
                    else if (!Regex.IsMatch(item.Excerpt, @"\n\nArtwork by\b"))
                    {
                        item.Excerpt = item.Excerpt.Replace("Artwork by", "\r\nArtwork by");
                    }

                    this.Items.Add(item);
                }
                // Set after the loop because the setter indexes Items at the new position, so
                // position must be a valid index into items.
                CurrentPosition = position;
            }
            _TotalPosts = totalPosts;
            _Page = page;
            this.IsEnabled = true;
        }

        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set { SetProperty(ref _IsEnabled, value); }
        }

        public bool IsNextVisible
        {
            get
            {
                return _IsNextVisible;
            }
            set
            {
                SetProperty(ref _IsNextVisible, value);
            }
        }

        public bool IsPrevVisible
        {
            get
            {
                return _IsPrevVisible;
            }
            set
            {
                SetProperty(ref _IsPrevVisible, value);
            }
        }

        public ObservableRangeCollection<NewsTable> Items
        {
            get { return _Items; }
            set { SetProperty(ref _Items, value); }
        }

        public int CurrentPosition
        {
            get
            {
                return _CurrentPosition;
            }
            set
            {
                SetProperty(ref _CurrentPosition, value);
                // Prev hides only at index 0 and Next only at the last index, so with one item
                // both hide; with 3 items at position 2, Prev shows and Next hides.
                if (_CurrentPosition == 0)
                {
                    IsPrevVisible = false;
                    if (_CurrentPosition == this._Items.Count - 1)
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
                    if (_CurrentPosition == this._Items.Count - 1)
                    {
                        IsNextVisible = false;
                    }
                    else
                    {
                        IsNextVisible = true;
                    }
                }
                // Every position change is reported as a page view, which needs Items to hold the
                // new position.
                App.FirebaseAnalytic.TrackPage(this._Items[this._CurrentPosition].Link.ToAnalyticLink(), _PostId == 0 ? "direct" : "push notifications");
            }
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

        public ICommand OnNext => _OnNext ?? (_OnNext = new Command(async (obj) =>
        {
            if (CurrentPosition < Items.Count - 1)
            {
                CurrentPosition++;
            }
            else if (CurrentPosition == Items.Count - 1)
            {
                try
                {
                    await LoadMore();
                    // An empty batch, meaning nothing returned or only duplicates, ends paging and
                    // leaves the position on the last item.
                    if (!_addedItems.Any())
                    {
                        _CanLoadMore = false;
                        return;
                    }
                    // The carousel gets the new items before the increment, so the position lands
                    // on the first added item.
                    _Page.ForceReloadCarouselView(_addedItems);
                    CurrentPosition++;
                }
                catch (Exception)
                {
                    // LoadMore disables the controls and sets IsBusy before fetching, so a failure
                    // restores both here.
                    this._IsLoadingRemote = false;
                    this.IsEnabled = true;
                    this.IsBusy = false;
                }
            }
        }));

        public ICommand OnPrev => _OnPrev ?? (_OnPrev = new Command((obj) =>
        {
            if (CurrentPosition > 0)
            {
                CurrentPosition--;
            }
        }));

        public ICommand ShareLink => _ShareLink ?? (_ShareLink = new Command((obj) =>
        {
            try
            {
                App.FirebaseAnalytic.TrackEvent(EventName.SHAREABLE_IMAGES, EventKey.SHARE_BUTTON_CLICK, this._Items[this._CurrentPosition].Link.ToAnalyticLink());

                // Shares the current item's image URL and title through the platform IShare
                // implementation; an exception here or in analytics shows the alert instead.
                DependencyService.Get<IShare>().Share(string.Empty, Items[CurrentPosition].ImageUrl, Items[CurrentPosition].Title);
            }
            catch (Exception)
            {
                _Page.DisplayAlert("Share Image", "Fail to share image", "Ok");
            }
        }));

        /// <summary>
        /// Fetches one post by id, converts it and applies the same Excerpt clean-up as the
        /// constructor, leaving it as the only item. When the service returns null, Items stays
        /// empty and CurrentPosition is not set. On an exception only the busy and loading flags
        /// are cleared.
        /// </summary>
        private async Task LoadPost(int postId)
        {
            try
            {
                this.Items.Clear();
                this.IsBusy = true;
                this._IsLoadingRemote = true;
                Models.Post post = await _PostService.GetPost(postId).ConfigureAwait(true);
                if (post != null)
                {
                    var newsTable = _PostService.ToNewsTable(post, null);
                    newsTable.Excerpt = ParseHelper.ReplaceBRTag(newsTable.Content);
                    newsTable.Excerpt = ParseHelper.CleanHtmlTagOnly(newsTable.Excerpt);

                    if (Regex.IsMatch(newsTable.Excerpt, @"\n\r\n\r\n\nArtwork by\b"))
                    {
                        newsTable.Excerpt = newsTable.Excerpt.Replace("\n\r\n\r\n\nArtwork by", "\r\n\r\nArtwork by");
                    }
                    else if (Regex.IsMatch(newsTable.Excerpt, @"\r\n\r\n\nArtwork by\b"))
                    {
                        newsTable.Excerpt = newsTable.Excerpt.Replace("\r\n\r\n\nArtwork by", "\r\n\r\nArtwork by");
                    }
                    else if (!Regex.IsMatch(newsTable.Excerpt, @"\n\nArtwork by\b"))
                    {
                        newsTable.Excerpt = newsTable.Excerpt.Replace("Artwork by", "\r\nArtwork by");
                    }

                    this.Items.Add(newsTable);
                    // Set only after the add, because the setter reads Items[0].
                    this.CurrentPosition = 0;
                }
                this.IsBusy = false;
                this._IsLoadingRemote = false;
                this.IsEnabled = true;
            }
            catch (Exception ex)
            {
                this.IsBusy = false;
                this._IsLoadingRemote = false;
            }
        }

        /// <summary>
        /// Requests page _CurrentPage with perPage entries and appends posts whose NewsId is not
        /// yet in Items. _addedItems is reset first, so a null or empty result leaves it empty.
        /// TotalRecords changes only when posts arrive.
        /// </summary>
        private async Task GetRemotePosts(int perPage, bool isFirstLoad = false)
        {
            this._IsLoadingRemote = true;
            _addedItems = new List<NewsTable>();
            var posts = await _PostService.GetRemoteAllPosts(Constants.ShareableImagesCategories, _CurrentPage, perPage);
            if (posts.posts != null && posts.posts.Any())
            {
                this.TotalRecords = posts.count;

                if (isFirstLoad)
                {
                    this.Items = new ObservableRangeCollection<NewsTable>();
                }

                foreach (var post in posts.posts)
                {
                    if (this.Items.FirstOrDefault(x => x.NewsId == post.NewsId) == null)
                    {
                        _addedItems.Add(post);
                    }
                }
                this.Items.AddRange(_addedItems);
            }
            this._IsLoadingRemote = false;
        }

        private async Task LoadMore()
        {
            if (_CanLoadMore)
            {
                this.IsBusy = true;
                // Waits in 100 ms steps for any running fetch to finish before the page counter
                // moves.
                while (_IsLoadingRemote) { await Task.Delay(100); }
                this.IsEnabled = false;
                _CurrentPage++;
                await GetRemotePosts(10);
                this.IsEnabled = true;
                this.IsBusy = false;
                App.FirebaseAnalytic.TrackEvent(EventName.ARCHIVE, EventKey.LOAD_MORE_POSTS, "SHAREABLE IMAGES");
            }
        }
    }
}
