/*
 * Loads an article's comments into a two-level tree and keeps it in Items for the page to bind to,
 * with paging and comment submission. LoadComments rebuilds the list from page 1, or from the
 * response handed in at construction, and LoadMoreComments appends later pages that the LoadMore
 * command asks for. Both submit overloads post through CommentService, then clear the cached
 * response and call LoadComments so the list is fetched again. _IsLoadingRemote, _CurrentPage,
 * _TotalItemsCount and _CanLoadMore are shared by these paths and coordinate them, and
 * isSendingComment stops a second submit while one is in flight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.AppCenter.Analytics;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Tables;
using TelleRo.Views;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class CommentViewModel : BaseViewModel
    {
        private CommentPage _Page;
        private readonly CommentService _CommentService = new CommentService();
        /// <summary>
        /// Article whose comments are listed and to which new comments and replies are posted.
        /// </summary>
        private readonly long _PostId;
        /// <summary>
        /// Top-level comments (Parent == 0) gathered so far; replies are attached to their
        /// Childrens, not kept here.
        /// </summary>
        private List<Comment> _ParentComments = new List<Comment>();
        /// <summary>
        /// Set while a service call runs; the LoadMore command polls it so a page load never starts
        /// during another load.
        /// </summary>
        private bool _IsLoadingRemote;
        /// <summary>
        /// _TotalItemsCount counts every row received, parents and replies alike, and is compared
        /// with the server total to decide _CanLoadMore.
        /// </summary>
        private int _CurrentPage = 1, _TotalItemsCount;
        private bool _CanLoadMore;
        /// <summary>
        /// Response passed in by the caller; while Item1 is non-null, LoadComments uses it instead
        /// of calling the service.
        /// </summary>
        private (List<Comment>, int) _CommentResponse;
        private NewsTable _News;

        public int PostCount { get; private set; }

        /// <summary>
        /// Reads the login state once, so the placeholder text matches whether the user can post.
        /// </summary>
        public CommentViewModel(CommentPage page, long postId, (List<Comment>, int) commentResponse, NewsTable news)
        {
            _Page = page;
            _PostId = postId;
            _News = news;
            _CommentResponse = commentResponse;
            IsLogin = App.Current.IsLogin;
            // The IsLogin setter has just stored the value in _IsLogin, so testing the field is
            // equivalent.
            if (_IsLogin)
            {
                PlaceholderComment = "Add a comment...";
            }
            else
            {
                PlaceholderComment = "You need to login first to add comment";
            }
        }

        /// <summary>
        /// Replaces Items with the tree built from one page: each parent is added to Items and each
        /// reply to the Childrens of the parent whose Id matches its Parent. A reply whose parent
        /// is not on the same page is dropped.
        /// </summary>
        public async Task LoadComments(bool withBusyIndicator = true)
        {
            _IsLoadingRemote = true;
            // Submits pass false so only their loading dialog shows, not the page's busy indicator
            // as well.
            IsBusy = withBusyIndicator;

            try
            {
                var commentResponse = _CommentResponse;
                if (commentResponse.Item1 == null)
                {
                    // Paging starts again at page 1, so a reload after a submit shows the newest
                    // comments even when load-more had raised the page.
                    _CurrentPage = 1;
                    commentResponse = await _CommentService.ListComments(_PostId, _CurrentPage);
                }
                IsBusy = false;
                _IsLoadingRemote = false;
                // Everything is cleared before rebuilding, so a reload never duplicates entries.
                _TotalItemsCount = 0;
                Items.Clear();
                _ParentComments.Clear();
                PostCount = commentResponse.Item2;

                // A total of zero leaves Items empty and _CanLoadMore unchanged.
                if (commentResponse.Item2 > 0)
                {
                    foreach (var comment in commentResponse.Item1)
                    {
                        _TotalItemsCount++;
                        if (comment.Parent == 0)
                        {
                            _ParentComments.Add(comment);
                        }
                    }

                    // Except removes the parents, so only replies go through the nested match
                    // below.
                    var childComments = commentResponse.Item1.Except(_ParentComments);
                    foreach (var childComment in childComments)
                    {
                        foreach (var parentComment in _ParentComments)
                        {
                            if (childComment.Parent == parentComment.Id)
                            {
                                parentComment.Childrens.Add(childComment);
                            }
                        }
                    }

                    UserDialogs.Instance.HideLoading();

                    Items.AddRange(_ParentComments);
                    // Example: a server total of 45 with 20 rows read gives true, so LoadMore will
                    // ask for page 2.
                    _CanLoadMore = commentResponse.Item2 > _TotalItemsCount;
                }
                UserDialogs.Instance.HideLoading();

            }
            catch (Exception)
            {
                _CanLoadMore = false;
                UserDialogs.Instance.HideLoading();
                IsBusy = false;
                _IsLoadingRemote = false;
                await UserDialogs.Instance.AlertAsync("Load failed", "Error", "OK");
            }
        }

        /// <summary>
        /// Fetches the page already set by the LoadMore command and merges it into the existing
        /// tree; replies on this page can attach to parents from earlier pages, because
        /// _ParentComments is kept between calls.
        /// </summary>
        public async Task LoadMoreComments()
        {
            _IsLoadingRemote = true;

            try
            {
                var (comments, count) = await _CommentService.ListComments(_PostId, _CurrentPage);
                IsBusy = false;
                _IsLoadingRemote = false;

                if (count > 0)
                {
                    foreach (var comment in comments)
                    {
                        _TotalItemsCount++;
                        if (comment.Parent == 0)
                        {
                            _ParentComments.Add(comment);
                        }
                    }

                    // Every row is tested here, parents included; a row is attached only when its
                    // Parent equals the Id of a known parent.
                    foreach (var childComment in comments)
                    {
                        foreach (var parentComment in _ParentComments)
                        {
                            if (childComment.Parent == parentComment.Id)
                            {
                                parentComment.Childrens.Add(childComment);
                            }
                        }
                    }

                    UserDialogs.Instance.HideLoading();
                    // Only the parents of this page are added; earlier ones are already in Items.
                    Items.AddRange(_ParentComments.Except(Items).ToList());
                    // As in LoadComments, more pages exist while the server total exceeds the rows
                    // read so far.
                    _CanLoadMore = count > _TotalItemsCount;
                }
                UserDialogs.Instance.HideLoading();

            }
            catch (Exception)
            {
                _CanLoadMore = false;
                UserDialogs.Instance.HideLoading();
                IsBusy = false;
                _IsLoadingRemote = false;
            }
        }

        /// <summary>
        /// Posts the text bound to Comment as a top-level comment, then reloads the list from the
        /// server so it reflects the new state.
        /// </summary>
        public async Task SubmitComment()
        {
            try
            {
                if (isSendingComment)
                {
                    return;
                }
                // Text equal to the placeholder is treated as empty as well.
                if (string.IsNullOrWhiteSpace(_Comment) || _Comment.Equals(_PlaceholderComment, StringComparison.Ordinal))
                {
                    Comment = "";
                    await UserDialogs.Instance.AlertAsync("Comment cannot be blank", "Error", "OK");
                }
                else
                {
                    isSendingComment = true;
                    UserDialogs.Instance.ShowLoading("Please Wait...");
                    _IsLoadingRemote = true;
                    var comment = await _CommentService.InsertComment(_Comment, _PostId);
                    if (comment != null)
                    {
                        // Clearing Item1 makes LoadComments fetch from the service instead of
                        // reusing the response from construction.
                        _CommentResponse.Item1 = null;
                        Comment = "";
                        // LoadComments hides the loading dialog on each of its paths, so the
                        // HideLoading after it finds nothing left open.
                        await LoadComments(false);
                        UserDialogs.Instance.HideLoading();
                        await UserDialogs.Instance.AlertAsync("Comment is successfully submitted and waiting for moderation", "Success", "OK");
                        App.FirebaseAnalytic
                            .TrackEvent(EventName.ARTICLE, EventKey.SUBMIT_COMMENT_SUCCESS, _News.Link.ToAnalyticLink());
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        _IsLoadingRemote = false;
                        await UserDialogs.Instance.AlertAsync("Comment failed to submit", "Error", "OK");
                    }
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                _IsLoadingRemote = false;
                await UserDialogs.Instance.AlertAsync("Comment failed to submit", "Error", "OK");
            }
            // Reached after success, failure and exceptions; the early return skips it, but then
            // the flag was already true.
            isSendingComment = false;
        }
        /// <summary>
        /// Posts a reply under parentId; the text comes as an argument instead of from Comment, and
        /// placeholder text is not checked.
        /// </summary>
        public async Task SubmitComment(long parentId, string comment)
        {
            try
            {
                if (isSendingComment)
                {
                    return;
                }
                if (string.IsNullOrWhiteSpace(comment))
                {
                    await UserDialogs.Instance.AlertAsync("Comment can not be blank", "Error", "OK");
                }
                else
                {
                    // Line breaks are removed before the text is sent.
                    comment = comment.Replace(Environment.NewLine, "");
                    isSendingComment = true;
                    UserDialogs.Instance.ShowLoading("Please Wait...");
                    _IsLoadingRemote = true;
                    var insertedComment = await _CommentService.InsertComment(comment, _PostId, parentId);
                    if (insertedComment != null)
                    {
                        _CommentResponse.Item1 = null;
                        await LoadComments(false);
                        await UserDialogs.Instance.AlertAsync("Comment is successfully submitted and waiting for moderation", "Success", "OK");
                        App.FirebaseAnalytic.TrackEvent(EventName.ARTICLE, EventKey.SUBMIT_REPLY_COMMENT_SUCCESS, _News.Link.ToAnalyticLink());
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        _IsLoadingRemote = false;
                        await UserDialogs.Instance.AlertAsync("Comment failed to submit", "Error", "OK");
                    }
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                _IsLoadingRemote = false;
                await UserDialogs.Instance.AlertAsync("Comment failed to submit", "Error", "OK");
            }
            isSendingComment = false;
        }

        private string _Comment;
        public string Comment
        {
            get => _Comment;
            set => SetProperty<string>(ref _Comment, value);
        }

        private bool _IsLogin;
        public bool IsLogin
        {
            get => _IsLogin;
            set => SetProperty<bool>(ref _IsLogin, value);
        }

        private string _PlaceholderComment;
        public string PlaceholderComment
        {
            get => _PlaceholderComment;
            set => SetProperty<string>(ref _PlaceholderComment, value);
        }

        /// <summary>
        /// Public field, not a bindable property, so setting it raises no change notification.
        /// </summary>
        public bool isSendingComment;

        private ObservableRangeCollection<Comment> _Items = new ObservableRangeCollection<Comment>();
        public ObservableRangeCollection<Comment> Items
        {
            get => _Items;
            set => SetProperty<ObservableRangeCollection<Comment>>(ref _Items, value);
        }


        private ICommand _LoadMore;
        public ICommand LoadMore
        {
            get =>
            _LoadMore ??
            (_LoadMore = new Command(async (obj) =>
            {
                // Checked once before waiting, so a load that starts in the meantime is not
                // re-checked.
                if (_CanLoadMore)
                {
                    // Polls every 100 ms until the current load finishes, then advances the page
                    // so the next call fetches the following one.
                    while (_IsLoadingRemote)
                    {
                        await Task.Delay(100);
                    }
                    _CurrentPage++;
                    App.FirebaseAnalytic.TrackEvent(EventName.ARCHIVE, EventKey.LOAD_MORE_POSTS, "COMMENTS");
                    await this.LoadMoreComments();
                }
            }));
        }

    }
}
