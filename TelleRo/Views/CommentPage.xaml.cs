/*
 * Shows one post's comments and lets the user add comments and replies through a CommentViewModel
 * built from the post id, the preloaded comments with their count, and the news item. Each time
 * the page appears it subscribes to the home page's reply messages and hooks the editor's events,
 * and it undoes both when it disappears, so those two methods must stay paired. The editor shows
 * its placeholder as real text, which is swapped out on focus.
 */
using TelleRo.Controls;
using TelleRo.Models;
using TelleRo.Tables;
using TelleRo.ViewModels;
using SlideOverKit;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommentPage : MenuContainerPage
	{
        readonly CommentViewModel commentViewModel;

        DetailSideMenu _SlideMenu;
        NewsTable _News;

        public CommentPage (long postId, (List<Comment>, int) commentResponse, NewsTable news)
		{
            InitializeComponent ();

            _News = news;
            commentViewModel = new CommentViewModel(this, postId, commentResponse, news);
            
            NavigationPage.SetHasNavigationBar(this, false);
            this.BackgroundColor = App.StatusBarColor;

            _SlideMenu = new DetailSideMenu(this);
            this.SlideMenu = _SlideMenu;

            NavBar.ShowMenu = ShowMenu;
            NavBar.BackPressed = async () =>
            {
                await Navigation.PopAsync(true);
            };
            NavBar.ShowBackButton();
            NavBar.SetTitle("Comments");
            BindingContext = commentViewModel;

            // The focus handler clears the editor only when its text matches this exact
            // placeholder.
            commentEditor.Text = commentEditor.Placeholder;

            commentViewModel.LoadComments(true);
        }

        private void OnCommentSelected(object sender, ItemTappedEventArgs e)
        {
            // Clearing the selection removes the highlight, so the same comment can be tapped
            // again.
            if (e.Item is Comment comment)
            {
                ((ListView)sender).SelectedItem = null;
            }
        }

       

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.SetSafeArea(this);

            // Without the matching unsubscribe, every return to the page would add another handler
            // and submit each reply more than once.
            MessagingCenter.Subscribe<MainPage, (string commentText, long parentId)>(App.HomePage, "ReplySubmitted", async(sender, reply) =>
            {
                await commentViewModel.SubmitComment(reply.parentId, reply.commentText);
            });

            // With a count of 3 the title becomes "Comments (3)"; at zero it stays "Comments".
            if (commentViewModel.PostCount > 0)
            {
                NavBar.SetTitle($"Comments ({commentViewModel.PostCount})");
            }

            // These are detached on disappearing, so each event runs one handler.
            commentEditor.Focused += OnCommentEditorFocused;
            commentEditor.Completed += OnCommentEditorCompleted;
        }

        void OnCommentEditorCompleted(object sender, EventArgs e)
        {
            var text = commentEditor.Text;

            commentViewModel.SubmitComment();
        }

        void OnCommentEditorFocused(object sender, FocusEventArgs e)
        {
            if (e.IsFocused)
            {
                if (commentEditor.Text.Equals(commentEditor.Placeholder, StringComparison.Ordinal))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        commentEditor.Text = "";
                    });
                }
            }
            else
            {
                // An empty editor gets its placeholder back, which restores the state the focus
                // branch checks for.
                if (string.IsNullOrEmpty(commentEditor.Text))
                {
                    commentEditor.Text = commentEditor.Placeholder;
                }
            }
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<MainPage, (string commentText, long parentId)>(App.HomePage, "ReplySubmitted");

            commentEditor.Focused -= OnCommentEditorFocused;
            commentEditor.Completed -= OnCommentEditorCompleted;

            base.OnDisappearing();
        }
    }
}
