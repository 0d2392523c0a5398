/*
 * Supplies the side menu's user name, avatar and login button text. The constructor fills the name
 * and avatar from secure storage at once. It then starts GetUser on a thread-pool task without
 * waiting, so it returns before the stored or fetched user replaces those values. It also listens
 * for "UpdateProfile" messages from App to refresh the name and avatar.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using TelleRo.Tables;
using TelleRo.Services;
using Plugin.SecureStorage;


namespace TelleRo.ViewModels
{
    public class MenuViewModel : BaseViewModel
	{
		public MenuViewModel()
		{
			if (App.Current.IsLogin)
			{
				Username = CrossSecureStorage.Current.GetValue("user_name");
				var avatar = CrossSecureStorage.Current.GetValue("user_avatar");
				if (!string.IsNullOrWhiteSpace(avatar))
				{
					Avatar = avatar;
				}
			}
			Task.Run(async () => await GetUser());
			MessagingCenter.Subscribe<App, UserTable>(App.Current, "UpdateProfile", (sender, user) =>
			{
				Username = user.Name;
				Avatar = user.Avatar;
			});
		}

		private readonly UserService _UserService = new UserService();
		private string _LoginButtonContent;
		private string _Username = string.Empty;
		private string _Avatar = "default_avatar_without_text.png";

		/// <summary>
		/// Tries the locally stored user first and the service only if none is found. A missing
		/// user leaves the current values unchanged. The avatar changes only when it is non-empty,
		/// so the default image stays otherwise.
		/// </summary>
		private async Task GetUser()
		{
			if (App.Current.IsLogin)
			{
				LoginButtonContent = "LOG OUT";
				try
				{
					var user = await _UserService.GetCurrentUserLocally();
					if (user == null)
					{
						user = await _UserService.GetCurrentUser();
					}
					if (user == null)
					{
						return;
					}

					Username = user.Name;
					if (!string.IsNullOrWhiteSpace(user.Avatar))
					{
						Avatar = user.Avatar;
					}
				}
				catch (Exception exception)
				{

				}
			}
			else
			{
				Username = "Guest";
				LoginButtonContent = "LOGIN";
			}
		}

		public string LoginButtonContent
		{
			get { return _LoginButtonContent; }
			set { SetProperty(ref _LoginButtonContent, value); }
		}

		public string Username
		{
			get { return _Username; }
			set { SetProperty(ref _Username, value); }
		}

		public string Avatar
		{
			get { return _Avatar; }
			set { SetProperty(ref _Avatar, value); }
		}

		private ICommand _LoginCommand;
		/// <summary>
		/// Calls Logout whether or not a user is signed in.
		/// </summary>
		public ICommand LoginCommand => _LoginCommand ?? (_LoginCommand = new Command(() =>
		{
			App.Current.Logout();
		}));

		private string _SearchWord;
		public string SearchWord
		{
			get { return _SearchWord; }
			set { SetProperty(ref _SearchWord, value); }
		}
	}
} 
