/*
 * Drives an article detail page in two modes chosen by a flag: a regular article, whose HTML body
 * is shown in a web view and whose button shares its link, and a The Works entry, whose body comes
 * from a JSON app-content field and whose button opens a separate page. SetCommentView stores the
 * article and the mode flag that GetPost and the button command read, so it must run first; the
 * one-argument constructor leaves that call to the caller. GetPost(NewsTable) fills the view from
 * a stored article plus its comment count and like state, GetPost(int) fetches by id and saves the
 * result locally, and GetNewPost only fetches and converts.
 */
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.NativeFeatures;
using TelleRo.Services;
using TelleRo.Tables;
using TelleRo.Views;
using Plugin.Connectivity;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class NewsDetailViewModel : BaseViewModel
    {
        /// <summary>
        /// Hosting page, used for alerts and navigation; GetPost casts it to NewsDetailPage to set
        /// the like button.
        /// </summary>
        private readonly Xamarin.Forms.Page _Page;

        /// <summary>
        /// Link of the loaded article, set by either GetPost overload and turned into the share
        /// target by ButtonCommand.
        /// </summary>
        private string _Uri;
        /// <summary>
        /// Mode flag from SetCommentView: false selects the regular-article paths, true the The
        /// Works paths.
        /// </summary>
        private bool _IsTheWorks = false;
        /// <summary>
        /// Article stored by SetCommentView; GetPost(NewsTable) takes the comment and vote ids from
        /// it, and ButtonCommand reads its Link and AppContent.
        /// </summary>
        private NewsTable _News;

        //for the visibility of the header information of the page to avoid partial data loading to the page
        private bool _IsHeaderVisible;
        public bool IsHeaderVisible { get => _IsHeaderVisible; set => SetProperty(ref _IsHeaderVisible, value); }

        private bool _IsButtonVisible;
        /// <summary>
        /// Set true only at the end of a completed load; it stays false when a The Works entry has
        /// no app content.
        /// </summary>
        public bool IsButtonVisible { get => _IsButtonVisible; set => SetProperty(ref _IsButtonVisible, value); }
        private bool _IsShown = false;

        public bool IsShown { get => _IsShown; set => SetProperty(ref _IsShown, value); }

        private bool _IsLoading;

        public bool IsLoading { get => _IsLoading; set => SetProperty(ref _IsLoading, value); }

        private bool _IsCommentEnable;

        /// <summary>
        /// IsCommentEnable and IsCommentDisable are always set together to opposite values in
        /// SetCommentView, so the view can bind either one.
        /// </summary>
        public bool IsCommentEnable { get => _IsCommentEnable; set => SetProperty(ref _IsCommentEnable, value); }
        private bool _IsCommentDisable;

        public bool IsCommentDisable { get => _IsCommentDisable; set => SetProperty(ref _IsCommentDisable, value); }

        private string _PageTitle;

        public string PageTitle { get => _PageTitle; set => SetProperty(ref _PageTitle, value); }

        private string _CategoryName;

        public string CategoryName { get => _CategoryName; set => SetProperty(ref _CategoryName, value); }

        private string _AuthorName;

        public string AuthorName { get => _AuthorName; set => SetProperty(ref _AuthorName, value); }

        public int AuthorId { get; private set; }

        private Color _TextColor;
        public Color TextColor { get => _TextColor; set => SetProperty(ref _TextColor, value); }

        private string _ImageUrl;
        public string ImageUrl { get => _ImageUrl; set => SetProperty(ref _ImageUrl, value); }

        private string _PostDate;
        public string PostDate { get => _PostDate; set => SetProperty(ref _PostDate, value); }

        private string _PostTitle;
        public string PostTitle { get => _PostTitle; set => SetProperty(ref _PostTitle, value); }        

        private int _CommentNumber;
        public int CommentNumber { get => _CommentNumber; set => SetProperty(ref _CommentNumber, value); }

        private int _LikeNumber;
        public int LikeNumber { get => _LikeNumber; set => SetProperty(ref _LikeNumber, value); }

        /// <summary>
        /// Comment list paired with a total; Item2 is what GetPost copies into CommentNumber.
        /// </summary>
        public (System.Collections.Generic.List<Comment>, int) CommentResponse { get; private set; }

        private double _ImageHeight;
        public double ImageHeight { get => _ImageHeight; set => SetProperty(ref _ImageHeight, value); }

        private HtmlWebViewSource _WebViewSource;
        public HtmlWebViewSource WebViewSource { get => _WebViewSource; set => SetProperty(ref _WebViewSource, value); }

        // services
        private readonly PostService _PostService = new PostService();
        private readonly UserService _UserService = new UserService();
        private readonly CommentService _CommentService = new CommentService();

        // commands
        private ICommand _ButtonCommand;

        public NewsDetailViewModel(Xamarin.Forms.Page page)
        {
            IsHeaderVisible = false;
            IsButtonVisible = false;
            // Keeps a 1024:613 proportion to the screen width; for a fractional width of 512.0
            // this gives 512 / 1024 * 613 = 306.5.
            ImageHeight = App.ScreenWidth / 1024 * 613; // calculate image height
            _Page = page;
        }

        public NewsDetailViewModel(Xamarin.Forms.Page page, NewsTable news, bool isTheWorks)
        {
            IsHeaderVisible = false;
            IsButtonVisible = false;
            ImageHeight = App.ScreenWidth / 1024 * 613; // calculate image height
            _Page = page;

            // Runs the same setup as the one-argument constructor, then stores the article and
            // mode at once, so GetPost can be called straight away.
            SetCommentView(news, isTheWorks);
        }

        /// <summary>
        /// Records the article and mode, then derives the page title, category label and comment
        /// state; it reads news.RawCategories, so news must not be null.
        /// </summary>
        public void SetCommentView(NewsTable news, bool isTheWorks)
        {
            _News = news;
            _IsTheWorks = isTheWorks;

            if (_IsTheWorks)
            {
                // IsShown is only ever cleared here; nothing in this class sets it true.
                IsShown = false; // hide featured articles

                PageTitle = "The Works";
            }
            else
                PageTitle = "Writings";

            // set the category of the article
            CategoryName = $"  {ParseHelper.CategoryToCategoryName(news.RawCategories, true)}  ";

            // A plain substring test over the whole raw category string; a null or blank string
            // leaves comments enabled.
            if (!string.IsNullOrWhiteSpace(_News.RawCategories) && (_News.RawCategories.Contains("75") || _News.RawCategories.Contains("76")))
            {
                IsCommentEnable = false;
                IsCommentDisable = true;
            }
            else
            {
                IsCommentEnable = true;
                IsCommentDisable = false;
            }
        }

        public async Task GetPost(NewsTable news)
        {
            // Makes the method yield before any other work, so the caller gets control back
            // immediately.
            await Task.Delay(1);

            try
            {
                // get comments
                this.CommentResponse = await _CommentService.ListComments(_News.NewsId, 1);
                CommentNumber = CommentResponse.Item2;

                // A LikeCount that is not an integer throws here and jumps to the catch below, so
                // the vote lookup is skipped and the like button is left as it was.
                LikeNumber = int.Parse(news.LikeCount);

                //Check if the post is liked by current user, and set the state of the like button accordingly
                if (_Page is NewsDetailPage)
                {
                    // Only a detail page has a like button, so other hosting pages skip this
                    // network call.
                    VoteResponse response = await _PostService.GetVotePost(_News.NewsId);

                    // Only a Karma of 1 counts as liked; a null response or any other value shows
                    // the unliked state.
                    if (response != null && response.Karma == 1)
                    {
                        // set like button state and vote id
                        ((NewsDetailPage)_Page).ChangeStateLike(true);
                        ((NewsDetailPage)_Page).VoteId = response.VoteId;
                    }
                    else
                        ((NewsDetailPage)_Page).ChangeStateLike(false);
                }
            }
            catch { }
            

            // Set whether or not the comment and vote lookups above succeeded.
            App.IsDetailArticleWebviewLoaded = true;

            // get details from news
            _Uri = news.Link;
            ImageUrl = news.ImageUrl;
            PostTitle = news.Title;
            AuthorName = news.AuthorName.ToUpper();
            AuthorId = news.AuthorId;
            // Abbreviated month, a period, two-digit day and four-digit year, then upper-cased as
            // a whole.
            PostDate = news.PublishedDate.ToString("MMM. dd, yyyy").ToUpper();

            if (!_IsTheWorks)
            {
                // EXTERNAL NEWS
                // assign content 

                // insert custom css and script
                string html = news.Content;
                // Prepends a head element so the article body picks up the bundled stylesheet and
                // scripts and left-aligned paragraphs.
                html = html.Insert(0, @"<head> <link rel=""stylesheet"" href=""default.css"">
                                                <script src=""jquery.min.js""></script>
                                                <script src=""script.js""></script>
                                                <style>
                                                    p{
                                                        text-align: left;
                                                    }
                                                </style>
                                            </head>");

                // The platform base URL lets the relative names default.css, jquery.min.js and
                // script.js resolve to local files.
                WebViewSource = new HtmlWebViewSource
                {
                    Html = html,
                    BaseUrl = DependencyService.Get<IBaseUrl>().Get()
                };
            }
            else
            {
                // Try load The Works Content
                try
                {
                    // No app content: the header is shown but the button stays hidden, and the
                    // method returns before TextColor is set.
                    if (string.IsNullOrWhiteSpace(news.AppContent))
                    {
                        IsHeaderVisible = true;
                        IsButtonVisible = false;
                        return;
                    }

                    // A deserialisation error lands in the catch below, which alerts and then lets
                    // the method go on to show the header and button.
                    TheWorksAppContent appContent = Newtonsoft.Json.JsonConvert.DeserializeObject<TheWorksAppContent>(news.AppContent);

                    // insert css and script
                    if (appContent.Images != null && appContent.Description != null)
                    {
                        // Both Images and Description must be present; otherwise WebViewSource
                        // keeps whatever value it already had.
                        string html = appContent.Description;
                        html = html.Insert(0, @"<head> <link rel=""stylesheet"" href=""default_works.css"">
                                                <script src=""jquery.min.js""></script>
                                                <script src=""script.js""></script>
                                                <style>
                                                    p{
                                                        text-align: left;
                                                    }
                                                </style>
                                            </head>");

                        WebViewSource = new HtmlWebViewSource
                        {
                            Html = html,
                            BaseUrl = DependencyService.Get<IBaseUrl>().Get()
                        };
                    }
                }
                catch (Exception ex)
                {
                    await _Page.DisplayAlert("Error", "Load failed", "Ok");
                }
            }

            // assign colors ==> return color based on cagory id
            TextColor = Color.FromHex(ParseHelper.CategoryToBackground(0));
            
            // Header and button become visible together only after the content and colour are
            // assigned.
            IsHeaderVisible = true;
            IsButtonVisible = true;
        }

        /// <summary>
        /// Fetches the post by id and fills the same properties as the other overload, but it
        /// leaves comments and likes untouched, and it reads _IsTheWorks, which stays false unless
        /// SetCommentView ran.
        /// </summary>
        public async Task GetPost(int id)
        {
            try
            {
                // A null result skips all assignments but still marks the load finished and shows
                // the header and button.
                Models.Post response = (await _PostService.GetPost(id));

                if (response != null)
                {
                    _Uri = response.Link;
                    // Uses the large media size for the header image.
                    ImageUrl = response.Media.Large;
                    PostTitle = response.Title.Rendered;
                    AuthorName = response.AuthorName.ToUpper();
                    AuthorId = response.Author;
                    PostDate = response.Date.ToString("MMM. dd, yyyy").ToUpper();

                    if (!_IsTheWorks)
                    {
                        // EXTERNAL NEWS
                        // assign content 

                        // insert custom css and script
                        string html = response.Content.Rendered;
                        html = html.Insert(0, @"<head> <link rel=""stylesheet"" href=""default.css"">
                                                <script src=""jquery.min.js""></script>
                                                <script src=""script.js""></script>
                                                <style>
                                                    p{
                                                        text-align: left;
                                                    }
                                                </style>
                                            </head>");

                        WebViewSource = new HtmlWebViewSource
                        {
                            Html = html,
                            BaseUrl = DependencyService.Get<IBaseUrl>().Get()
                        };
                    }

                    else
                    {
                        // Try load The Works Content
                        TheWorksAppContent appContent = Newtonsoft.Json.JsonConvert.DeserializeObject<TheWorksAppContent>(response.AppContent);

                        // insert custom css and script
                        if (appContent.Images != null && appContent.Description != null)
                        {
                            // Only building the HTML is guarded here; a deserialisation failure
                            // above goes to the outer catch instead.
                            try
                            {
                                string html = appContent.Description;
                                html = html.Insert(0, @"<head> <link rel=""stylesheet"" href=""default.css"">
                                                <script src=""jquery.min.js""></script>
                                                <script src=""script.js""></script>
                                                <style>
                                                    p{
                                                        text-align: left;
                                                    }
                                                </style>
                                            </head>");

                                WebViewSource = new HtmlWebViewSource
                                {
                                    Html = html,
                                    BaseUrl = DependencyService.Get<IBaseUrl>().Get()
                                };
                            }
                            catch (Exception ex)
                            {
                                await _Page.DisplayAlert("Error", "Load failed", "Ok");
                            }
                        }
                    }

                    // assign colors ==> return color based on cagory id
                    TextColor = Color.FromHex(ParseHelper.CategoryToBackground(0));

                    // Converts the fetched post and stores it through the table manager, so the
                    // article is also kept locally.
                    NewsTable data = _PostService.ToNewsTable(response);

                    NewsTable.Manager.Save(data);
                }

                // Reached for both a found and a null post; only an exception skips it.
                App.IsDetailArticleWebviewLoaded = true;

                IsBusy = false;

                IsHeaderVisible = true;
                IsButtonVisible = true;
            }
            catch (Exception ex)
            {
                // Clears the busy state before alerting so the page does not stay in a loading
                // state.
                IsBusy = false;
                await _Page.DisplayAlert("Error", "Load failed", "Ok");
            }
        }

        /// <summary>
        /// Fetches a post by id and returns it as a NewsTable without touching any view state.
        /// </summary>
        public async Task<NewsTable> GetNewPost(int id)
        {
            try
            {
                Models.Post response = (await _PostService.GetPost(id));
                NewsTable data = _PostService.ToNewsTable(response);

                App.IsDetailArticleWebviewLoaded = true;

                return data;
            }
            catch (Exception ex)
            {
            }

            // Any failure returns an entry whose ID is -1, so callers can tell it apart from a
            // real row.
            return new NewsTable() { ID = -1 };
        }

        private void RemoveElements()
        {
        }

        #region Commands
        public ICommand ButtonCommand
        {
            // Created once on first access and cached in _ButtonCommand.
            get => _ButtonCommand ?? (_ButtonCommand = new Command(async (obj) =>
            {
                // Regular articles share their link; The Works entries open their own detail page.
                if (!_IsTheWorks)
                {
                    // Track click share button
                    App.FirebaseAnalytic.TrackEvent(EventName.ARTICLE, EventKey.SHARE_BUTTON_CLICK, ParseHelper.ToAnalyticLink(_News.Link));

                    //open external news link
                    var link = DependencyService.Get<GARBEVEL.Library.Social.IShareableLink>();

                    // Needs _Uri to hold an absolute link, which only a completed GetPost sets.
                    link.Link = new Uri(_Uri);
                    link.Text = $"Check out this article \"{PostTitle}\"";

                    link.Share();
                }
                else
                {
                    // Open the works detail page
                    try
                    {
                        // The works page needs the JSON app content, so an entry without it gets
                        // an alert instead.
                        if (!string.IsNullOrWhiteSpace(_News.AppContent))
                        {
                            // Track view detail the works
                            App.FirebaseAnalytic.TrackEvent(EventName.THE_WORKS, EventKey.VIEW_DETAIL_CLICK, ParseHelper.ToAnalyticLink(_News.Link));

                            // Pushes onto the hosting page's navigation stack, so back returns
                            // here.
                            await _Page.Navigation.PushAsync(new TheWorksViewPage(_News));
                        }
                        else
                            await _Page.DisplayAlert("Error", "Data not available.", "Ok");
                    }
                    catch (Exception ex)
                    {
                        await _Page.DisplayAlert("Error", "Data not available.", "Ok");
                    }
                }
            }));
        }
        #endregion
    }
}
