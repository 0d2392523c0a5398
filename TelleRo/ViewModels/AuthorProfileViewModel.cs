/*
 * Loads an author's profile and their articles in two passes for an author profile page. Load
 * reads the user and first page through the non-remote service calls and shows them. It then calls
 * LoadRemote, which clears the list and fetches both again through the remote calls. Each pass
 * starts the user request and the posts request together, then awaits them in turn. ListHeight is
 * sized at 150 per loaded article. An HTML description, when present, is wrapped with a stylesheet
 * and scripts for a web view.
 */
using FFImageLoading.Work;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Tables;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class AuthorProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// Author id passed to every user and post query.
        /// </summary>
        private readonly int _Id;

        private int _TotalPosts;

        /// <summary>
        /// Passed unchanged to both post queries.
        /// </summary>
        private int _PostIdBefore;

        private UserTable _User;

        private string _OtherArticleUser;

        private double _ListHeight;

        private bool _IsDescriptionExist;

        private bool _IsIOS;

        private bool _IsAndroid;

        private bool _IsVisible;

        private HtmlWebViewSource _WebViewSource;

        private readonly UserService _UserService = new UserService();

        private readonly PostService _PostService = new PostService();

        /// <summary>
        /// Page number sent with each post query. It is never changed in this file, and the page
        /// size is always 5.
        /// </summary>
        private int _CurrentPage = 1;

        private ObservableRangeCollection<NewsTable> _Items = new ObservableRangeCollection<NewsTable>();

        /// <summary>
        /// name must not be null, because it is upper-cased for the heading. It also seeds User so
        /// the name shows before any load completes.
        /// </summary>
        public AuthorProfileViewModel(int id, int postIdBefore, string name)
        {
            _Id = id;
            _PostIdBefore = postIdBefore;
            User = new UserTable
            {
                Name = name
            };

            // Any platform other than iOS sets IsAndroid.
            if (Device.RuntimePlatform == Device.iOS)
            {
                IsIOS = true;
            }
            else
            {
                IsAndroid = true;
            }

            // For name "Ana Lee" this gives "OTHER ARTICLES BY ANA LEE".
            OtherArticleUser = $"OTHER ARTICLES BY {name.ToUpperInvariant()}";
        }

        public async Task Load()
        {
            try
            {
                IsVisible = false;
                IsBusy = true;

                // Both tasks start before either is awaited, so the two requests overlap.
                var checkUserTask = _UserService.GetUser(_Id);
                var postResponse = _PostService.GetAllPostsByAuthor(_Id, _PostIdBefore, _CurrentPage, 5);

                var checkUser = await checkUserTask;
                if (checkUser != null)
                {
                    User = checkUser;
                }

                // The page becomes visible as soon as the user is known, before the posts arrive.
                IsBusy = false;
                IsVisible = true;

                var response = await postResponse;
                if (response.Item1 != null && response.Item1.Any())
                {
                    _TotalPosts = response.Item2 + 1;
                    // The |= only ever turns CanLoadMore on. With Item2 = 10 here, _TotalPosts is
                    // 11, so it becomes true.
                    CanLoadMore |= _TotalPosts > 10;
                    Items.AddRange(response.Item1);
                    // Each article is given 150 units of height: 5 articles give 750.
                    ListHeight = Items.Count() * 150;
                }

                // After the first results are shown, the remote pass replaces them.
                await LoadRemote(true);
            }
            catch (Exception e)
            {
                IsBusy = false;
                LoggingService.Instance.LogWithCurrentMethodName(new Dictionary<string, string>()
                {
                    {"Payload1", e.ToString()}
                });
                // LoadRemote is skipped when this pass fails.
                await App.HomePage.DisplayAlert("Error", "Load failed", "OK");
            }
        }

        public async Task LoadRemote(bool isFirstLoad = false)
        {
            try
            {
                IsVisible = false;
                IsBusy = true;

                // The list is emptied before the remote results arrive, so the page shows no
                // articles while they load.
                if (Items != null && Items.Count > 0)
                {
                    Items.Clear();
                }

                var getUserTask = _UserService.GetRemoteUser(_Id);
                var postResponse = _PostService.GetRemoteAllPostsByAuthor(_Id, _PostIdBefore, _CurrentPage, 5);

                var checkUser = await getUserTask;
                if (checkUser != null)
                {
                    User = checkUser;

                    // With an empty description, the previous WebViewSource and IsDescriptionExist
                    // values are kept.
                    if (!string.IsNullOrEmpty(checkUser.Description))
                    {
                        var description = checkUser.Description;
                        // Prepends a head element with a stylesheet and two scripts by relative
                        // path. Unlike the about page, no BaseUrl is set.
                        description = description.Insert(0, "<head> <link rel=\"stylesheet\" href=\"default_works.css\">\n" +
                                                                "                                                <script src=\"jquery.min.js\"></script>\n" +
                                                                "                                                <script src=\"script.js\"></script>\n" +
                                                                "                                            </head>");

                        WebViewSource = new HtmlWebViewSource
                        {
                            Html = description
                        };

                        IsDescriptionExist = true;
                    }
                }

                var response = await postResponse;
                if (response.Item1 != null && response.Item1.Any())
                {
                    _TotalPosts = response.Item2;
                    CanLoadMore |= _TotalPosts > 10;
                    // On first load a new collection is assigned, which raises a change
                    // notification so the view binds to a fresh list.
                    if (isFirstLoad)
                    {
                        Items = new ObservableRangeCollection<NewsTable>();
                    }

                    Items.AddRange(response.Item1);
                    ListHeight = Items.Count() * 150;
                }

                IsBusy = false;
                IsVisible = true;
            }
            catch (Exception)
            {
                IsBusy = false;
                await App.HomePage.DisplayAlert("Error", "Load failed", "OK");
            }
        }

        public UserTable User
        {
            get => _User;
            set => SetProperty(ref _User, value);
        }

        public string OtherArticleUser
        {
            get => _OtherArticleUser;
            set => SetProperty(ref _OtherArticleUser, value);
        }

        public ObservableRangeCollection<NewsTable> Items
        {
            get => _Items;
            set => SetProperty(ref _Items, value);
        }

        public double ListHeight
        {
            get => _ListHeight;
            set => SetProperty(ref _ListHeight, value);
        }

        public bool IsDescriptionExist
        {
            get => _IsDescriptionExist;
            set => SetProperty(ref _IsDescriptionExist, value);
        }

        public bool IsIOS
        {
            get => _IsIOS;
            set => SetProperty(ref _IsIOS, value);
        }

        public bool IsAndroid
        {
            get => _IsAndroid;
            set => SetProperty(ref _IsAndroid, value);
        }

        public bool IsVisible
        {
            get => _IsVisible;
            set => SetProperty(ref _IsVisible, value);
        }

        public HtmlWebViewSource WebViewSource
        {
            get => _WebViewSource;
            set => SetProperty(ref _WebViewSource, value);
        }
    }
}
