/*
 * Backs the contact page: it loads the page's HTML and header image, fills the country list from
 * an embedded JSON resource, reads the signed-in user, and composes an email with the message. The
 * constructor starts GetText and GenerateCountries without awaiting them, so content, countries
 * and user details arrive after construction. GetUser runs only after the countries are loaded,
 * because it maps the user's country to a name through that list. SubmitCommand takes name and
 * country from the fields GetUser fills when signed in, and from the form fields otherwise.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Newtonsoft.Json;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.NativeFeatures;
using TelleRo.Services;
using TelleRo.Tables;
using Plugin.SecureStorage;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class ContactUsViewModel : BaseViewModel
    {
        private readonly PageService _PageService = new PageService();
        private readonly UserService _UserService = new UserService();
        /// <summary>
        /// Country name of the signed-in user, set by GetUser and used in the email body.
        /// </summary>
        private string _CountryLogin;
        /// <summary>
        /// Name exactly as stored, kept apart from the upper-cased LoginUsername shown on screen.
        /// </summary>
        private string _LoginNameRaw;
        private DateTime? _UserBirthDate;
        private bool _IsVisible;

        public ContactUsViewModel()
        {
            // IsBusy stays true and IsVisible false until GetText finishes.
            IsBusy = true;
            IsVisible = false;
            GetText();
            GenerateCountries();
            if (App.Current.IsLogin)
            {
                IsLogin = true;
                IsGuest = false;
            }
            else
            {
                IsLogin = false;
                IsGuest = true;
                LoginEmail = "";
            }
        }

        /// <summary>
        /// Reads the country list only when it is empty, deserializing the embedded JSON on a
        /// background task, then loads the user in either case.
        /// </summary>
        public async Task GenerateCountries()
        {
            if (!Countries.ToList().Any())
            {
                await Task.Run(() =>
                {
                    var assembly = typeof(ProfileDetailViewModel).GetTypeInfo().Assembly;
                    Stream stream = assembly.GetManifestResourceStream("TelleRo.countrylist.json");
                    string text = "";
                    using (var reader = new System.IO.StreamReader(stream))
                    {
                        text = reader.ReadToEnd();
                    }
                    return JsonConvert.DeserializeObject<List<Country>>(text);
                }).ContinueWith(async (countries) =>
                {
                    // Checked again because the list may have been filled while the file was being
                    // read.
                    if (!Countries.ToList().Any())
                    {
                        Countries.AddRange(countries.Result);
                    }

                    // Placed after the list is filled, because GetUser converts the user's country
                    // through Countries.
                    await GetUser();
                });
            }
            else
            {
                await GetUser();
            }
        }

        private bool _IsLogin;
        public bool IsLogin
        {
            get => _IsLogin;
            set => SetProperty<bool>(ref _IsLogin, value);
        }

        private bool _IsGuest;
        public bool IsGuest
        {
            get => _IsGuest;
            set => SetProperty<bool>(ref _IsGuest, value);
        }

        private string _ImageUrl;
        public string ImageUrl
        {
            get => _ImageUrl;
            set => SetProperty<string>(ref _ImageUrl, value);
        }

        private HtmlWebViewSource _WebViewSource;
        public HtmlWebViewSource WebViewSource
        {
            get => _WebViewSource;
            set => SetProperty<HtmlWebViewSource>(ref _WebViewSource, value);
        }

        private string _LoginUsername;
        public string LoginUsername
        {
            get => _LoginUsername;
            set => SetProperty<string>(ref _LoginUsername, value);
        }

        private string _LoginEmail;
        public string LoginEmail
        {
            get => _LoginEmail;
            set => SetProperty<string>(ref _LoginEmail, value);
        }

        private string _SignOutText;
        public string SignOutText
        {
            get => _SignOutText;
            set => SetProperty<string>(ref _SignOutText, value);
        }

        private string _Name;
        public string Name
        {
            get => _Name;
            set => SetProperty<string>(ref _Name, value);
        }

        private string _Email;
        public string Email
        {
            get => _Email;
            set => SetProperty<string>(ref _Email, value);
        }

        private string _Country;
        public string Country
        {
            get => _Country;
            set => SetProperty<string>(ref _Country, value);
        }

        private string _Message;
        public string Message
        {
            get => _Message;
            set => SetProperty<string>(ref _Message, value);
        }

        public bool IsVisible
        {
            get => _IsVisible;
            set => SetProperty<bool>(ref _IsVisible, value);
        }

        private ObservableRangeCollection<Country> _Countries = new ObservableRangeCollection<Country>();
        public ObservableRangeCollection<Country> Countries
        {
            get => this._Countries;
            set => SetProperty<ObservableRangeCollection<Country>>(ref _Countries, value);
        }

        private ICommand _SignOutCommand;
        /// <summary>
        /// Created on first access and reused afterwards, like the other commands.
        /// </summary>
        public ICommand SignOutCommand =>
        this._SignOutCommand ??
        (this._SignOutCommand = new Command((obj) =>
        {
            // The view switches to guest state before App.Current.Logout runs.
            IsLogin = false;
            IsGuest = true;
            LoginEmail = "";
            App.Current.Logout();

        }));

        private ICommand _SubmitCommand;
        /// <summary>
        /// Opens the device's mail app through a mailto URI with the subject and a body of name,
        /// country and message.
        /// </summary>
        public ICommand SubmitCommand =>
        this._SubmitCommand ??
        (this._SubmitCommand = new Command((obj) =>
        {
            var emailAddress = "contact@contactdesk.example";
            var emailSubject = "[Contact Us]";
            var emailBody = new StringBuilder();

            // When signed in, the form fields are ignored in favour of the profile values GetUser
            // loaded.
            var name = App.Current.IsLogin ? _LoginNameRaw : _Name;
            var country = App.Current.IsLogin ? _CountryLogin : _Country;

            emailBody.AppendLine("Name: " + name);
            emailBody.AppendLine("Country: " + country);
            emailBody.AppendLine("Message:");
            emailBody.AppendLine(_Message);

            // The subject and body are inserted without URI escaping.
            Launcher.OpenAsync(new System.Uri($"mailto:{emailAddress}?subject={emailSubject}&body={emailBody}"));

        }));

        /// <summary>
        /// Fetches the contact page, takes the full-size thumbnail as ImageUrl and the first
        /// AppContent entry as HTML, and shows it in a web view.
        /// </summary>
        public async Task GetText()
        {
            try
            {
                var page = await _PageService.GetContactUsContent();
                if (page != null)
                {
                    ImageUrl = page.Page.ThumbnailImages.Full.Url;
                    var content = page.Page.CustomFields.AppContent[0];
                    // Prepends a head with two stylesheet links; they are relative, so they
                    // resolve against the BaseUrl set below.
                    content = content.Insert(0, "<head> <link rel=\"stylesheet\" href=\"default.css\">\n" +
                                                            "                                                            <link rel=\"stylesheet\" href=\"static.css\"></head>");
                    this.WebViewSource = new HtmlWebViewSource()
                    {
                        Html = content,
                        BaseUrl = DependencyService.Get<IBaseUrl>().Get()
                    };
                }
                // A null page still makes the view visible, just without content.
                IsBusy = false;
                IsVisible = true;
            }
            catch (Exception)
            {
                // On failure IsVisible stays false, so the content area stays hidden.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Collects every error before reporting, so one alert lists all of them on separate lines.
        /// Example: a guest with a blank name and a malformed email sees both messages at once.
        /// Name, country and email are checked only for guests; the message is checked for
        /// everyone.
        /// </summary>
        private bool ValidateInput()
        {
            StringBuilder message = new StringBuilder();
            bool success = true;

            if (!App.Current.IsLogin)
            {
                if (string.IsNullOrWhiteSpace(_Name))
                {
                    message.AppendLine("Name cannot be blank");
                    success = false;
                }

                if (string.IsNullOrWhiteSpace(_Country))
                {
                    message.AppendLine("Country cannot be blank");
                    success = false;
                }
                else if (!_Countries.Select(x => x.CountryName).Contains(_Country))
                {
                    message.AppendLine("Country is not valid");
                    success = false;
                }

                if (string.IsNullOrWhiteSpace(_Email))
                {
                    message.AppendLine("Email cannot be blank");
                    success = false;
                }
                else if (!_Email.IsValidEmail())
                {
                    message.AppendLine("Email is not valid");
                    success = false;
                }
            }

            if (string.IsNullOrWhiteSpace(_Message))
            {
                message.AppendLine("Message cannot be blank");
                success = false;
            }

            if (!success)
            {
                App.Current.MainPage.DisplayAlert("Error", message.ToString(), "OK");
            }

            return success;
        }

        /// <summary>
        /// Fills the signed-in user's display fields, trying the locally stored user first and the
        /// server only when none is stored.
        /// </summary>
        public async Task GetUser()
        {
            if (App.Current.IsLogin)
            {
                try
                {
                    var user = await _UserService.GetCurrentUserLocally();
                    if (user == null)
                    {
                        user = await _UserService.GetCurrentUser(false);
                    }
                    if (user == null)
                    {
                        // With no user found, the fields keep their earlier values.
                        return;
                    }

                    LoginUsername = user.Name.ToUpper();
                    _LoginNameRaw = user.Name;
                    _UserBirthDate = user.BirthDate;

                    // The email is read from secure storage, not from the user record.
                    LoginEmail = CrossSecureStorage.Current.GetValue("user_email", null);
                    _CountryLogin = user.Country.ToCountryName(Countries.ToList());
                    SignOutText = $"Not {user.Name}? Sign Out";
                }
                catch (Exception)
                {
                }

            }
            else
            {
                LoginUsername = "Guest";
                LoginEmail = "";
            }
        }
    }
}
