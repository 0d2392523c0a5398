/*
 * Sets up one comment cell's reply box according to login state and handles taps that show the
 * reply area or show and hide child replies. Each tap handler flips a visibility flag on the
 * Comment bound to the tapped Label, then on iOS asks the cell to remeasure. The reply box shows
 * its own placeholder as text, which is cleared on focus.
 */
using System;
using Xamarin.Forms;
using TelleRo.Models;
using System.Threading.Tasks;

namespace TelleRo.Controls
{
	public partial class CommentViewCell : ViewCell
	{
		/// <summary>
		/// Milliseconds between the two size refreshes in each tap handler.
		/// </summary>
		const int DELAY = 50;

		public CommentViewCell()
		{
			InitializeComponent();

			// When logged out, the box is disabled and its text is set to the notice, so the
			// notice shows as content.
			if (!App.Current.IsLogin)
			{
				ReplyLayout.IsEnabled = false;
				ReplyText.IsEnabled = false;

				ReplyText.Placeholder = "You need to login first to add comment";
				ReplyText.Text = "You need to login first to add comment";
			}
			else
			{
				ReplyLayout.IsEnabled = true;
				ReplyText.IsEnabled = true;

				ReplyText.Placeholder = "Add a comment...";
				ReplyText.Text = "Add a comment...";

				ReplyText.Focused += (sender, e) =>
				{
					if (e.IsFocused)
					{
						// Only text exactly equal to the placeholder is cleared, so typed text
						// survives refocusing.
						if (!String.IsNullOrEmpty(ReplyText.Text) && ReplyText.Text.Equals(ReplyText.Placeholder, StringComparison.Ordinal))
						{
							Device.BeginInvokeOnMainThread(() => ReplyText.Text = "");
						}
					}
					else
					{
						if (String.IsNullOrEmpty(ReplyText.Text))
						{
							ReplyText.Text = ReplyText.Placeholder;
						}
					}
				};

				// Unfocused events report IsFocused false, so this restores the placeholder when
				// the box is left empty.
				ReplyText.Unfocused += (sender, e) =>
				{
					if (e.IsFocused)
					{
						if (!String.IsNullOrEmpty(ReplyText.Text) && ReplyText.Text.Equals(ReplyText.Placeholder, StringComparison.Ordinal))
						{
							Device.BeginInvokeOnMainThread(() => ReplyText.Text = "");
						}
					}
					else
					{
						if (String.IsNullOrEmpty(ReplyText.Text))
						{
							ReplyText.Text = ReplyText.Placeholder;
						}
					}
				};
			}
		}

		async void ReplyTapped(object sender, EventArgs e)
		{
			// If the sender is not a Label bound to a Comment, no flag changes, but the iOS resize
			// below still runs.
			var item = sender as Label;
			if (item is object)
			{
				var data = item.BindingContext as Comment;
				if (data != null)
				{
					data.IsReplyVisible = true;
				}
			}

			// Refreshes the size at once and again 50 ms later.
			if (Device.RuntimePlatform == "iOS")
			{
				ForceUpdateSize();
				await Task.Delay(DELAY);
				ForceUpdateSize();
			}
		}

		async void HideRepliesTapped(object sender, EventArgs e)
		{
			var item = sender as Label;
			if (item is object)
			{
				var data = item.BindingContext as Comment;
				if (data != null)
				{
					data.IsChildrenVisible = false;
				}
			}

			if (Device.RuntimePlatform == "iOS")
			{
				ForceUpdateSize();
				await Task.Delay(DELAY);
				ForceUpdateSize();
			}
		}

		async void ViewRepliesTapped(object sender, EventArgs e)
		{
			var item = sender as Label;
			if (item is object)
			{
				var data = item.BindingContext as Comment;
				if (data != null)
				{
					data.IsChildrenVisible = true;
				}
			}

			if (Device.RuntimePlatform == "iOS")
			{
				ForceUpdateSize();
				await Task.Delay(DELAY);
				ForceUpdateSize();
			}
		}
	}
}
