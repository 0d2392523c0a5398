/*
 * A dimmed popup that shows the category about to be followed under "YOU ARE NOW FOLLOWING" and
 * performs the follow when OK is tapped. Either constructor builds the same layout in code; the
 * list form names and colors only its first id but follows every id in the list. Button handlers
 * are attached when the page appears and removed when it disappears. A successful follow updates
 * App.Current.CategoryIdFollowed and sends "ClosePopup" and "ChangeIcon" with a true flag before
 * the popup closes, while Cancel sends only "ClosePopup". Both handlers share the one loading
 * dialog field and hide, dispose and clear it before any alert or close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Tables;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace TelleRo.Views
{
	public class FollowPopup : PopupPage
	{
		private readonly UserService _UserService;
		/// <summary>
		/// Used by the single-id constructor, and by Follow only when _CategoryIds is null or
		/// empty; the list constructor leaves it at 0.
		/// </summary>
		private readonly int _CategoryId;
		/// <summary>
		/// Null after the single-id constructor, and that null is what sends Follow down its
		/// single-category branch.
		/// </summary>
		private readonly List<int> _CategoryIds;
		/// <summary>
		/// Set true only after a follow returns a user; both messages carry it, so subscribers can
		/// tell a follow from a cancel.
		/// </summary>
		private bool _IsFollowed = false;
		/// <summary>
		/// Created hidden in the constructor. Any path that ends a follow attempt or closes the
		/// popup hides, disposes and nulls it, so Follow makes a new one when OK is tapped again
		/// after a failed attempt left the popup open.
		/// </summary>
		private IProgressDialog _Loading;

		private Button _CancelButton;
		private Button _OkButton;

		private NewsTable _News;

		public FollowPopup(int categoryId, NewsTable news)
		{
			_UserService = new UserService();
			// The false fourth argument creates the dialog without showing it; Follow shows it
			// only once OK is tapped.
			_Loading = UserDialogs.Instance.Loading("Loading...", null, null, false);
			_News = news;
			_CategoryId = categoryId;

			// Black at half opacity dims the page beneath the popup.
			BackgroundColor = new Color(0, 0, 0, 0.5);

			var preLabel = new Controls.SemiBoldLabel
			{
				Text = "YOU ARE NOW FOLLOWING",
				TextColor = Color.White,
				FontSize = 16,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 25, 0, 15)
			};

			// The name here and the background color in the next layout both come from ParseHelper
			// for the same category id.
			var categoryLabel = new Controls.SemiBoldLabel
			{
				Text = ParseHelper.CategoryToCategoryName(categoryId),
				TextColor = Color.White,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 15,
				HeightRequest = 25,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			var categoryStacklayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = Color.FromHex(ParseHelper.CategoryToBackground(categoryId)),
				Padding = new Thickness(20, 10),
				Margin = new Thickness(0, 0, 0, 10),
				Spacing = 0,
				Children = {
					categoryLabel
				}
			};

			_CancelButton = new Controls.WhiteButton
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = "CANCEL",
				FontSize = 14,
				HeightRequest = 50
			};

			_OkButton = new Controls.OrangeButton
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = "OK",
				HeightRequest = 50
			};

			// Two 0.5-star columns share the width equally, so inside the 300-wide panel each
			// button gets 150.
			var gridLayout = new Grid()
			{
				ColumnSpacing = 0,
				RowDefinitions = {
					new RowDefinition {Height = GridLength.Auto}
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
				},
				VerticalOptions = LayoutOptions.EndAndExpand
			};

			gridLayout.Children.Add(_CancelButton, 0, 0);
			gridLayout.Children.Add(_OkButton, 1, 0);

			var content = new StackLayout
			{
				BackgroundColor = Color.FromHex("232323"),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 300,
				HeightRequest = 170,
				Margin = 20,
				Spacing = 0,
				Children = {
					preLabel,
					categoryStacklayout,
					gridLayout
				}
			};

			Content = content;
		}

		/// <summary>
		/// Builds the same layout as the single-id constructor, but the list must hold at least one
		/// id, because First() throws on an empty list. Only that first id is named and colored,
		/// although Follow follows all of them.
		/// </summary>
		public FollowPopup(List<int> categoryIds, NewsTable news)
		{
			_UserService = new UserService();
			_Loading = UserDialogs.Instance.Loading("Loading...", null, null, false);
			_News = news;
			_CategoryIds = categoryIds;

			BackgroundColor = new Color(0, 0, 0, 0.5);

			var preLabel = new Controls.SemiBoldLabel
			{
				Text = "YOU ARE NOW FOLLOWING",
				TextColor = Color.White,
				FontSize = 16,
				HorizontalOptions = LayoutOptions.Center,
				Margin = new Thickness(0, 25, 0, 15)
			};

			var categoryLabel = new Controls.SemiBoldLabel
			{
				Text = ParseHelper.CategoryToCategoryName(categoryIds.First()),
				TextColor = Color.White,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 15,
				HeightRequest = 25,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};

			var categoryStacklayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = Color.FromHex(ParseHelper.CategoryToBackground(categoryIds.First())),
				Padding = new Thickness(20, 10),
				Margin = new Thickness(0, 0, 0, 10),
				Spacing = 0,
				Children = {
					categoryLabel
				}
			};

			_CancelButton = new Controls.WhiteButton
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = "CANCEL",
				FontSize = 14,
				HeightRequest = 50
			};

			_OkButton = new Controls.OrangeButton
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = "OK",
				HeightRequest = 50
			};

			var gridLayout = new Grid()
			{
				ColumnSpacing = 0,
				RowDefinitions = {
					new RowDefinition {Height = GridLength.Auto}
				},
				ColumnDefinitions = {
					new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength(0.5, GridUnitType.Star) }
				},
				VerticalOptions = LayoutOptions.EndAndExpand
			};

			gridLayout.Children.Add(_CancelButton, 0, 0);
			gridLayout.Children.Add(_OkButton, 1, 0);

			var content = new StackLayout
			{
				BackgroundColor = Color.FromHex("232323"),
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center,
				WidthRequest = 300,
				HeightRequest = 170,
				Margin = 20,
				Spacing = 0,
				Children = {
					preLabel,
					categoryStacklayout,
					gridLayout
				}
			};

			Content = content;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Paired with the removal in OnDisappearing, so showing the popup again does not
			// attach a second handler to either button.
			_CancelButton.Clicked += ClosePopup;
			_OkButton.Clicked += Follow;
		}

		protected override void OnDisappearing()
		{
			_CancelButton.Clicked -= ClosePopup;
			_OkButton.Clicked -= Follow;

			base.OnDisappearing();
		}

		/// <summary>
		/// Returning false keeps the popup open when the dimmed background is tapped, so only the
		/// two buttons close it.
		/// </summary>
		protected override bool OnBackgroundClicked()
		{
			return false;
		}

		/// <summary>
		/// Returning true marks the hardware back press as handled, which leaves the popup open.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return true;
		}

		private async void Follow(object sender, EventArgs e)
		{
			try
			{
				// Logged before any service call, so the OK tap is counted even when the follow
				// fails.
				App.FirebaseAnalytic.TrackEvent(EventName.ARTICLE, EventKey.FOLLOW_CATEGORY_OK_CLICK, _News.Link.ToAnalyticLink());

				if (_Loading == null)
				{
					_Loading = UserDialogs.Instance.Loading("Loading...");
				}

				_Loading.Show();
				UserTable user = null;

				// On the list path every id is tried in turn, and one success is enough. With ids
				// 3 and 5, if 3 fails and 5 succeeds, user comes from 5 and no alert is shown. If
				// both fail, the alert shows the message from 5, the last failure.
				if (_CategoryIds != null && _CategoryIds.Any())
				{
					bool isSuccess = false;
					string errorMessage = string.Empty;

					foreach (int cid in _CategoryIds)
					{
						try
						{
							user = await _UserService.FollowCategory(cid);
							isSuccess = true;
						}
						catch (Exception error)
						{
							errorMessage = error.Message;
						}
					}

					// Every id failed. The loading dialog is closed before the alert is awaited,
					// and returning leaves the popup open, so OK can be tapped again.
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
					// On the single path a failure is not caught here. It ends in the outer catch,
					// which shows a fixed message instead of the service's.
					user = await _UserService.FollowCategory(_CategoryId);
				}

				if (_Loading != null)
				{
					_Loading.Hide();
					_Loading.Dispose();
					_Loading = null;
				}

				// A null user sends no message and leaves the popup open, with the loading dialog
				// already gone.
				if (user != null)
				{
					// The followed ids are parsed again from the returned user's UserId instead of
					// being added to, so the app's list matches what the service returned.
					App.Current.CategoryIdFollowed = ParseHelper.ParseFollowCategory(user.UserId);

					_IsFollowed = true;

					// Both messages use this popup as sender and a bool argument, so a subscriber
					// must register for FollowPopup with bool to receive them.
					MessagingCenter.Send(this, "ClosePopup", _IsFollowed);
					MessagingCenter.Send(this, "ChangeIcon", _IsFollowed);

					await Navigation.PopPopupAsync(true);
				}
			}
			catch (Exception)
			{
				if (_Loading != null)
				{
					_Loading.Hide();
					_Loading.Dispose();
					_Loading = null;
				}

				await UserDialogs.Instance.AlertAsync("Failed to follow category", "Error", "OK");
			}
		}

		/// <summary>
		/// Sends the current flag, which is still false here unless a follow succeeded, then closes
		/// without calling the service.
		/// </summary>
		private void ClosePopup(object sender, EventArgs e)
		{
			App.FirebaseAnalytic.TrackEvent(EventName.ARTICLE, EventKey.FOLLOW_CATEGORY_CANCEL_CLICK, _News.Link.ToAnalyticLink());

			if (_Loading != null)
			{
				_Loading.Hide();
				_Loading.Dispose();
				_Loading = null;
			}

			MessagingCenter.Send(this, "ClosePopup", _IsFollowed);

			// Not awaited, so the handler returns while the popup is still closing.
			Navigation.PopPopupAsync(true);
		}
	}
}
