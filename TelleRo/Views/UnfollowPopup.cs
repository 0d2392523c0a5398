/*
 * Shows a modal popup asking whether to unfollow a news category, and on OK asks UserService to
 * unfollow it. It can be built for one category id or for a list of ids, and in both cases only
 * one category name and colour is displayed. The OK and CANCEL handlers are attached while the
 * page is visible. Results go out through MessagingCenter as "ClosePopup" and "ChangeIcon"
 * messages, each carrying the follow state. A single loading dialog is shared by both handlers and
 * is disposed and set to null after each use.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Acr.UserDialogs;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using TelleRo.Models;
using TelleRo.Controls;
using TelleRo.Tables;
using TelleRo.Services;
using TelleRo.Helpers;

namespace TelleRo.Views
{
    /// <summary>
    /// The page can only be closed through its two buttons, because both the background tap and the
    /// back button are overridden.
    /// </summary>
    public class UnfollowPopup : PopupPage
    {
        private readonly UserService _UserService;
        /// <summary>
        /// Only read when _CategoryIds is null or empty, so the list constructor leaves it at 0 and
        /// never uses it.
        /// </summary>
        private readonly int _CategoryId;
        private readonly List<int> _CategoryIds;
        /// <summary>
        /// Starts true and turns false only after an unfollow succeeds with a non-null user, so a
        /// cancel always reports true.
        /// </summary>
        private bool _IsFollowed;
        /// <summary>
        /// Created hidden in the constructor, then disposed and set to null by whichever handler
        /// finishes first; Unfollow recreates it if it is null.
        /// </summary>
        private IProgressDialog _Loading;
        private Button _CancelButton;
		private Button _OkButton;
        private NewsTable _News;

        public UnfollowPopup(int categoryId, NewsTable news)
        {
            _UserService = new UserService();
            _IsFollowed = true;
            // Passing false for the show argument creates the dialog without displaying it, so
            // nothing appears until Unfollow calls Show.
            _Loading = UserDialogs.Instance.Loading("Loading...", null, null, false);
            _News = news;
            _CategoryId = categoryId;
            // Black with alpha 0.5 dims the page behind the popup instead of hiding it.
            BackgroundColor = new Xamarin.Forms.Color(0, 0, 0, 0.5);


            var labelTop = new SemiBoldLabel
            {
                Text = "YOU ARE CURRENTLY FOLLOWING",
                TextColor = Xamarin.Forms.Color.White,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Xamarin.Forms.Thickness(0, 25, 0, 15)
            };

            var categoryLabel = new SemiBoldLabel
            {
                Text = ParseHelper.CategoryToCategoryName(categoryId),
                TextColor = Xamarin.Forms.Color.White,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                FontSize = 15,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // The coloured badge behind the name takes its hex colour from the category id, so the
            // label and badge always match the same category.
            var layoutCategory = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Xamarin.Forms.Color.FromHex(ParseHelper.CategoryToBackground(categoryId)),
                Padding = new Xamarin.Forms.Thickness(20, 10),
                Margin = new Xamarin.Forms.Thickness(0, 0, 0, 15),
                Spacing = 0,
                Children = { categoryLabel }
            };

            var labelBottom = new SemiBoldLabel
            {
                Text = "WOULD YOU LIKE TO UNFOLLOW?",
                TextColor = Xamarin.Forms.Color.White,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            _CancelButton = new WhiteButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "CANCEL",
                FontSize = 14,
                HeightRequest = 50
            };

            _OkButton = new OrangeButton
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "OK",
                FontSize = 14,
                HeightRequest = 50
			};

            // Two star columns of 0.5 each split the row in half, so CANCEL and OK each get 150 of
            // the 300 wide card.
            var buttonLayout
                = new Grid
{
    RowDefinitions =
    {
        new RowDefinition { Height = GridLength.Auto}
    },
    ColumnDefinitions =
    {
        new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) }
    },
    ColumnSpacing = 0,
    VerticalOptions = LayoutOptions.EndAndExpand
};
buttonLayout.Children.Add(_CancelButton, 0, 0);
buttonLayout.Children.Add(_OkButton, 1, 0);

            // The card has a fixed size of 300 by 210, and the button grid's EndAndExpand pushes
            // the buttons to its bottom edge.
            var content = new StackLayout
            {
                BackgroundColor = Xamarin.Forms.Color.FromHex("393E41"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 300,
                HeightRequest = 210,
                Margin = 20,
                Spacing = 0,
                Children = { labelTop, layoutCategory, labelBottom, buttonLayout }
            };

            Content = content;
        }

        /// <summary>
        /// Builds the same layout as the single id constructor, but only the first id is shown.
        /// Unfollow still processes every id in the list.
        /// </summary>
        public UnfollowPopup(List<int> categoryIds, NewsTable news)
        {
            _UserService = new UserService();
            _IsFollowed = true;
            _Loading = UserDialogs.Instance.Loading("Loading...", null, null, false);
            _News = news;
            _CategoryIds = categoryIds;
            BackgroundColor = new Xamarin.Forms.Color(0, 0, 0, 0.5);


            var labelTop = new SemiBoldLabel
            {
                Text = "YOU ARE CURRENTLY FOLLOWING",
                TextColor = Xamarin.Forms.Color.White,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Xamarin.Forms.Thickness(0, 25, 0, 15)
            };

            var categoryLabel = new SemiBoldLabel
            {
                Text = ParseHelper.CategoryToCategoryName(categoryIds.First()),
                TextColor = Xamarin.Forms.Color.White,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                FontSize = 15,
                HeightRequest = 25,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            var layoutCategory = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Xamarin.Forms.Color.FromHex(ParseHelper.CategoryToBackground(categoryIds.First())),
                Padding = new Xamarin.Forms.Thickness(20, 10),
                Margin = new Xamarin.Forms.Thickness(0, 0, 0, 15),
                Spacing = 0,
                Children = { categoryLabel }
            };

            var labelBottom = new SemiBoldLabel
            {
                Text = "WOULD YOU LIKE TO UNFOLLOW?",
                TextColor = Xamarin.Forms.Color.White,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            _CancelButton = new WhiteButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "CANCEL",
                FontSize = 14,
                HeightRequest = 50
            };

            _OkButton = new OrangeButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "OK",
                FontSize = 14,
                HeightRequest = 50
            };

            var buttonLayout
                = new Grid
                {
                    RowDefinitions =
    {
        new RowDefinition { Height = GridLength.Auto}
    },
                    ColumnDefinitions =
    {
        new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) },
        new ColumnDefinition { Width = new GridLength(.5, GridUnitType.Star) }
    },
                    ColumnSpacing = 0,
                    VerticalOptions = LayoutOptions.EndAndExpand
                };
            buttonLayout.Children.Add(_CancelButton, 0, 0);
            buttonLayout.Children.Add(_OkButton, 1, 0);

            var content = new StackLayout
            {
                BackgroundColor = Xamarin.Forms.Color.FromHex("393E41"),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 300,
                HeightRequest = 210,
                Margin = 20,
                Spacing = 0,
                Children = { labelTop, layoutCategory, labelBottom, buttonLayout }
            };

            Content = content;
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnDisappearing keeps exactly one handler per
        /// button while the page is shown, even if it appears more than once.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            _CancelButton.Clicked += ClosePopup;
            _OkButton.Clicked += Unfollow;
        }

        protected override void OnDisappearing()
		{
            _CancelButton.Clicked -= ClosePopup;
            _OkButton.Clicked -= Unfollow;
			base.OnDisappearing();
		}

        /// <summary>
        /// Returning false keeps the popup open when the dimmed area outside the card is tapped.
        /// </summary>
        protected override bool OnBackgroundClicked()
		{
			return false;
		}

        /// <summary>
        /// Returning true marks the hardware back press as handled, so it does not dismiss the
        /// popup.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
			return true;
        }

        /// <summary>
        /// Unfollows either every id in the list or the single id. On success it updates the
        /// followed categories, sends both messages and pops the page. On any failure it shows an
        /// alert and the popup stays open.
        /// </summary>
        private async void Unfollow(object sender, EventArgs e)
        {
            try
            {
                App.FirebaseAnalytic.TrackEvent(EventName.ARTICLE, EventKey.UNFOLLOW_CATEGORY_OK_CLICK, _News.Link.ToAnalyticLink());
                // A failed earlier attempt disposes and nulls the dialog, so it is rebuilt before
                // a retry.
                if (_Loading == null)
                    _Loading = UserDialogs.Instance.Loading("Loading...", null, null, false);
                _Loading.Show();
                UserTable user = null;
                if (_CategoryIds != null && _CategoryIds.Any())
                {
                    bool isSuccess = false;
                    string errorMessage = string.Empty;
                    // Each id is tried on its own and a failure does not stop the loop. For ids
                    // {3, 7}, if 3 succeeds and 7 throws, isSuccess is true, no alert is shown,
                    // and user holds the result for 3. The error for 7 is dropped.
                    foreach (int id in _CategoryIds)
                    {
                        try
                        {
                            user = await _UserService.UnfollowCategory(id);
                            isSuccess = true;
                        }
                        catch (Exception ex)
                        {
                            errorMessage = ex.Message;
                        }
                    }
                    // Reached only when every id failed. The alert shows only the message from the
                    // last failure, and the return skips the success path.
                    if (!isSuccess)
                    {
                        if (_Loading != null)
                        {
                            _Loading.Hide();
                            _Loading.Dispose();
                            _Loading = null;
                        }
                        await UserDialogs.Instance.AlertAsync(errorMessage, "Error", "OK");
                        return;
                    }
                }
                else
                {
                    // Unlike the loop above, a failure here is not caught locally and goes
                    // straight to the outer catch.
                    user = await _UserService.UnfollowCategory(_CategoryId);
                }
                if (_Loading != null)
                {
                    _Loading.Hide();
                    _Loading.Dispose();
                    _Loading = null;
                }
                // A null user with no exception hides the dialog but neither sends messages nor
                // closes the popup.
                if (user != null)
                {
                    // The followed category list is rebuilt from the returned user's UserId, not
                    // patched by removing the unfollowed ids.
                    App.Current.CategoryIdFollowed = ParseHelper.ParseFollowCategory(user.UserId);
                    _IsFollowed = false;
                    // Both messages carry false here. Receivers subscribed to this page type can
                    // tell a successful unfollow from a cancel, which sends true.
                    MessagingCenter.Send(this, "ClosePopup", _IsFollowed);
                    MessagingCenter.Send(this, "ChangeIcon", _IsFollowed);
                    // Popping makes OnDisappearing run, which detaches both button handlers.
                    await PopupNavigation.Instance.PopAsync();
                }
            }
            catch (Exception ex)
            {
                // Any exception that reaches this catch is shown as an alert and leaves the popup
                // open, so the user can press OK again.
                if (_Loading != null)
                {
                    _Loading.Hide();
                    _Loading.Dispose();
                    _Loading = null;
                }
                await UserDialogs.Instance.AlertAsync(ex.Message, "Error", "OK");
            }
        }

        /// <summary>
        /// Dismisses without unfollowing and reports the current follow state, which is true unless
        /// an unfollow has already succeeded.
        /// </summary>
        private void ClosePopup(object sender, EventArgs e)
        {
            try
            {
                App.FirebaseAnalytic.TrackEvent(EventName.ARTICLE, EventKey.UNFOLLOW_CATEGORY_CANCEL_CLICK, _News.Link.ToAnalyticLink());
                if (_Loading != null)
                {
                    _Loading.Hide();
                    _Loading.Dispose();
                    _Loading = null;
                }
                MessagingCenter.Send(this, "ClosePopup", _IsFollowed);
                // The pop is not awaited, so only exceptions thrown before it yields reach the
                // empty catch below, which discards them.
                PopupNavigation.Instance.PopAsync();
            }
            catch(Exception)
            { }
        }
    }
}
