/*
 * Runs a paged keyword search for posts and appends each page to SearchResults. SetSearchText
 * stores a new keyword URL-encoded, resets the page to 1 and clears the list. Search fetches the
 * current page. LoadMore waits for any running request, moves to the next page and calls Search
 * again. A response whose keyword has changed by the time it returns is dropped.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Input;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class SearchViewModel : BaseViewModel
    {
        private string _SearchWord;
        private readonly PostService _PostService = new PostService();
        private ObservableRangeCollection<Post> _SearchResults = new ObservableRangeCollection<Post>();
        /// <summary>
        /// True while a request is in flight; LoadMore polls it so the page number moves only after
        /// the previous page has arrived.
        /// </summary>
        private bool _IsLoadingRemote;
        public bool IsSearchDone { get; private set; }
        private int _CurrentPage = 1;
        public SearchViewModel(string searchWord)
        {
            // The service and analytics receive this encoded form; SetSearchText keeps the raw
            // text in App.SearchWord.
            _SearchWord = WebUtility.UrlEncode(searchWord);
        }

        public void SetSearchText(string searchWord)
        {
            _SearchWord = WebUtility.UrlEncode(searchWord);
            App.SearchWord = searchWord;
            IsSearchDone = false;
            _CurrentPage = 1;
            CanLoadMore = false;
            _IsLoadingRemote = false;
            SearchResults.Clear();
        }

        public async Task Search(bool withBusyIndicator = true)
        {
            try
            {
                App.FirebaseAnalytic.TrackEvent(EventName.SEARCH, EventKey.KEYWORD, _SearchWord);
                // This only turns IsBusy on; passing false leaves an existing busy state as it is.
                IsBusy |= withBusyIndicator;
                _IsLoadingRemote = true;
                var searchWord = _SearchWord;
                var postsTuple = await _PostService.SearchPosts(searchWord, _CurrentPage);
                // A new search started meanwhile: its own request fills the list.
                if (searchWord != _SearchWord)
                {
                    return;
                }
                IsBusy = false;
                if (postsTuple.Item1 != null && postsTuple.Item1.Any())
                {
                    IsEmpty = false;
                    SearchResults.AddRange(postsTuple.Item1);
                    // A page of four or more posts allows another page: 4 posts give true, 3 give
                    // false.
                    CanLoadMore = postsTuple.Item1.Count() >= 4;
                }
                else
                {
                    CanLoadMore = false;
                    // An empty later page keeps IsEmpty false when earlier pages were loaded.
                    IsEmpty = !SearchResults.Any();
                }
                IsSearchDone = true;
                _IsLoadingRemote = false;
            }
            catch (Exception)
            {
                IsBusy = false;
                // The error alert appears only when nothing has been shown yet; a failed later
                // page just stops paging.
                if (!SearchResults.Any())
                {
                    await App.Current.MainPage.DisplayAlert("Error", "Load failed", "OK");
                }

                CanLoadMore = false;
            }

            _IsLoadingRemote = false;
        }

        #region PROPERTY

        public ObservableRangeCollection<Post> SearchResults
        {
            get => _SearchResults;
            set => SetProperty(ref _SearchResults, value);
        }

        private bool _IsEmpty;
        public bool IsEmpty
        {
            get => _IsEmpty;
            set => SetProperty(ref _IsEmpty, value);
        }

        private bool _IsLoading;
        public bool IsLoading
        {
            get => _IsLoading;
            set => SetProperty(ref _IsLoading, value);
        }

        #endregion

        #region COMMAND
        private ICommand _LoadMore;
        public ICommand LoadMore => _LoadMore = _LoadMore ?? new Command(async () =>
        {
            if (CanLoadMore)
            {
                while (_IsLoadingRemote)
                {
                    await Task.Delay(100);
                }
                // Example: after page 1 has loaded, this requests page 2. If that request fails,
                // _CurrentPage stays 2 and CanLoadMore becomes false.
                _CurrentPage++;
                IsLoading = true;
                await Search(withBusyIndicator: false);
                IsLoading = false;
                App.FirebaseAnalytic.TrackEvent(EventName.ARCHIVE, EventKey.LOAD_MORE_POSTS, "SEARCH ARTICLE");
            }
        });

        #endregion
    }
}
