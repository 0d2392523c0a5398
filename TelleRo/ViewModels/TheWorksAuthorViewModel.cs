/*
 * Backs a page about an article's author and that author's other works. The constructor takes the
 * page, the article and the author's other articles, and copies those articles into NewsByAuthor
 * only when there are any. GetAuthorData then loads the author through PostService and the first
 * page of the article's comments through CommentService. It fills the bound name, images, counts
 * and an HTML bio for a WebView, with IsBusy and IsVisible bracketing the load. SharePost acts on
 * the stored article, and LastTappedItemCommand navigates through the same page.
 */
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Views;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using TelleRo.Tables;
using GARBEVEL.Library.Social;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class TheWorksAuthorViewModel : BaseViewModel
    {
        private Xamarin.Forms.Page _Page;
        private readonly PostService _PostService = new PostService();
        private readonly CommentService _CommentService = new CommentService();
        private NewsTable _News;
        private string _Uri;
        private string _PostTitle;
        /// <summary>
        /// Default avatar, kept when the author has neither a custom picture nor a 96 avatar URL.
        /// </summary>
        private string _ImageUrl = "default_avatar_without_text.png";
        private bool _IsVisible;
        private bool _IsOtherWorksExist;

        /// <summary>
        /// Holds the first page of comments and the total count returned by CommentService.
        /// GetAuthorData sets it.
        /// </summary>
        public (List<Comment> comments, int totalCount) CommentResponse { get; private set; }

        public TheWorksAuthorViewModel(Xamarin.Forms.Page page, NewsTable news, ObservableRangeCollection<NewsTable> newsByAuthor)
        {
            _Page = page;
            _News = news;
            _PostTitle = news.Title;
            _Uri = news.Link;
            // Keeps a 1024:613 width-to-height ratio at full screen width. For example, a width of
            // 375 gives 375 / 1024 * 613, about 224.5.
            ImageHeight = App.ScreenWidth / 1024d * 613d;

            // With no other works, NewsByAuthor stays null and IsOtherWorksExist stays false.
            if (newsByAuthor.Count > 0)
            {
                NewsByAuthor = new ObservableRangeCollection<NewsTable>();
                NewsByAuthor.AddRange(newsByAuthor);
                IsOtherWorksExist = true;
            }
        }

        #region -- Networking --

        /// <summary>
        /// Passes id to PostService.GetAuthor. Any exception shows a "Load failed" alert, including
        /// a LikeCount that Int32.Parse rejects. Properties assigned before the failure keep their
        /// values. A null author leaves every property unchanged. IsVisible and IsBusy are reset on
        /// every path.
        /// </summary>
        public async Task GetAuthorData(string id)
        {
            IsBusy = true;
            IsVisible = false;
            try
            {
                Author author = await _PostService.GetAuthor(id);
                if (author != null)
                {
                    Author = author;
                    AuthorName = Author.Name.ToUpper();
                    HeaderImageUrl = _News.ImageUrl;
                    // Only page 1 is requested. CommentNumber takes the total count, not the size
                    // of that page.
                    CommentResponse = await _CommentService.ListComments(_News.NewsId, 1);
                    CommentNumber = CommentResponse.totalCount;
                    LikeNumber = Int32.Parse(_News.LikeCount);
                    // Uses CustomPic first, then the 96 avatar URL, and otherwise keeps the
                    // default in _ImageUrl.
                    string url = author.CustomPic;
                    if (String.IsNullOrWhiteSpace(url) && !String.IsNullOrWhiteSpace(author.AvatarUrls.The96))
                        url = author.AvatarUrls.The96;
                    if (!String.IsNullOrWhiteSpace(url))
                        ImageUrl = url;
                    string html = author.Description;
                    // Prepends a head block that references the stylesheet and two scripts by
                    // relative file name before the bio is handed to the WebView.
                    html = html.Insert(0, @"<head> <link rel=""stylesheet"" href=""default_works.css"">
                                                <script src=""jquery.min.js""></script>
                                                <script src=""script.js""></script>
                                            </head>");
                    WebViewSource = new HtmlWebViewSource
                    {
                        Html = html
                    };
                }
            }
            catch (Exception)
            {
                await _Page.DisplayAlert("Error", "Load failed", "Ok");
            }
            IsVisible = true;
            IsBusy = false;
        }

        #endregion -- Networking --

        #region -- Public Properties --

        public bool IsVisible
        {
            get => _IsVisible;
            set => SetProperty(ref _IsVisible, value);
        }

        public bool IsOtherWorksExist
        {
            get => _IsOtherWorksExist;
            set => SetProperty(ref _IsOtherWorksExist, value);
        }

        public string AuthorName
        {
            get => _AuthorName;
            set => SetProperty(ref _AuthorName, value);
        }

        public string HeaderImageUrl
        {
            get => _HeaderImageUrl;
            set => SetProperty(ref _HeaderImageUrl, value);
        }

        public string ImageUrl
        {
            get => _ImageUrl;
            set => SetProperty(ref _ImageUrl, value);
        }

        public int CommentNumber
        {
            get => _CommentNumber;
            set => SetProperty(ref _CommentNumber, value);
        }

        public int LikeNumber
        {
            get => _LikeNumber;
            set => SetProperty(ref _LikeNumber, value);
        }

        public double ImageHeight
        {
            get => _ImageHeight;
            set => SetProperty(ref _ImageHeight, value);
        }

        public ObservableRangeCollection<NewsTable> NewsByAuthor
        {
            get => _NewsByAuthor;
            set => SetProperty(ref _NewsByAuthor, value);
        }

        public Author Author
        {
            get => _Author;
            set => SetProperty(ref _Author, value);
        }

        public HtmlWebViewSource WebViewSource
        {
            get => _WebViewSource;
            set => SetProperty(ref _WebViewSource, value);
        }

        /// <summary>
        /// Uses the platform IShareableLink from DependencyService. The Uri constructor needs _Uri,
        /// the article's Link, to be an absolute URI, or it throws inside the command. The
        /// analytics event uses the link converted by ParseHelper.ToAnalyticLink.
        /// </summary>
        public ICommand SharePost => _SharePost ?? (_SharePost =
                                         new Command((obj) =>
                                         {
                                             IShareableLink shareableLink = DependencyService.Get<IShareableLink>();
                                             shareableLink.Link = new Uri(_Uri);
                                             shareableLink.Text = "Check out this article \"" + _PostTitle + "\"";
                                             shareableLink.Share();
                                             App.FirebaseAnalytic.TrackEvent(EventName.THE_WORKS, EventKey.SHARE_BUTTON_CLICK, ParseHelper.ToAnalyticLink(_News.Link));
                                         }));


        private ICommand _SharePost;

        private ObservableRangeCollection<NewsTable> _NewsByAuthor;

        private Author _Author;

        private HtmlWebViewSource _WebViewSource;

        private int _CommentNumber;

        private int _LikeNumber;

        private string _AuthorName;

        private string _HeaderImageUrl;

        private double _ImageHeight;

        /// <summary>
        /// Pushes a detail page for a tapped NewsTable onto this page's navigation stack.
        /// Parameters of any other type are ignored.
        /// </summary>
        public ICommand LastTappedItemCommand => _LastTappedItemCommand ?? (_LastTappedItemCommand =
                                                     new Command(obj =>
                                                     {
                                                         NewsTable newsTable = obj as NewsTable;

                                                         if (newsTable != null)
                                                         {
                                                             _Page.Navigation.PushAsync(new NewsDetailPage(newsTable, true, 0));
                                                         }
                                                     }));


        private ICommand _LastTappedItemCommand;

        #endregion -- Public Properties --
    }
}
