/*
 * Backs the contribute screen. It loads the page's banner image and HTML from PageService, loads a
 * country list from an embedded JSON resource, fills in the signed-in user's details, and builds a
 * mailto link that carries the contribution. The constructor starts GetText and GenerateCountries
 * without awaiting them, so both run at the same time while IsBusy is true. GetUser runs only
 * after Countries is filled, because it turns the user's stored country into a name by looking it
 * up in that list. SubmitCommand then reads the private fields that GetUser set for a signed-in
 * user, or the bound form properties for a guest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using CarouselView.FormsPlugin.Abstractions;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Newtonsoft.Json;
using TelleRo.Controls;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.NativeFeatures;
using TelleRo.Services;
using TelleRo.Tables;
using TelleRo.Views;
using Plugin.SecureStorage;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class ContributeViewModel : BaseViewModel
    {
        PageService _PageService = new PageService();
        private readonly UserService _UserService = new UserService();
        
        /// <summary>
        /// These three fields are set only by GetUser for a signed-in user. SubmitCommand uses them
        /// in place of the form fields.
        /// </summary>
        string _CountryLogin;
        string _LoginNameRaw;
        DateTime? _UserBirthDate;
        
        /// <summary>
        /// The constructor returns before either started task finishes. IsLogin and IsGuest are set
        /// to opposite values from App.Current.IsLogin at construction time.
        /// </summary>
        public ContributeViewModel()
        {
            IsBusy = true;
            IsVisible = false;
            GetText();
            GenerateCountries();
            if(App.Current.IsLogin)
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

        #region Properties
        bool _IsVisible;
        public bool IsVisible
        {
            get => _IsVisible;
            set => SetProperty(ref _IsVisible, value);
        }

        bool _IsLogin;
        public bool IsLogin
        {
            get => _IsLogin;
            set => SetProperty(ref _IsLogin, value);
        }

        bool _IsGuest;
        public bool IsGuest
        {
            get => _IsGuest;
            set => SetProperty(ref _IsGuest, value);
        }

        string _ImageUrl;
        public string ImageUrl
        {
            get => _ImageUrl;
            set => SetProperty(ref _ImageUrl, value);
        }

        HtmlWebViewSource _WebViewSource;
        public HtmlWebViewSource WebViewSource
        {
            get => _WebViewSource;
            set => SetProperty(ref _WebViewSource, value);
        }

        string _LoginUsername;
        public string LoginUsername
        {
            get => _LoginUsername;
            set => SetProperty(ref _LoginUsername, value);
        }

        string _LoginEmail;
        public string LoginEmail
        {
            get => _LoginEmail;
            set => SetProperty(ref _LoginEmail, value);
        }

        string _SignOutText;
        public string SignOutText
        {
            get => _SignOutText;
            set => SetProperty(ref _SignOutText, value);
        }

        string _Name;
        public string Name
        {
            get => _Name;
            set => SetProperty(ref _Name, value);
        }

        string _Email;
        public string Email
        {
            get => _Email;
            set => SetProperty(ref _Email, value);
        }

        string _Country;
        public string Country
        {
            get => _Country;
            set => SetProperty(ref _Country, value);
        }

        string _Message;
        public string Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }

        /// <summary>
        /// The list starts empty and GenerateCountries fills it. ValidateInput and GetUser both
        /// look country names up in it.
        /// </summary>
        ObservableRangeCollection<Country> _Countries = new ObservableRangeCollection<Country>();
        public ObservableRangeCollection<Country> Countries
        {
            get => _Countries;
            set => SetProperty(ref _Countries, value);
        }

        ICommand _SignOutCommand;
        public ICommand SignOutCommand => _SignOutCommand ?? (_SignOutCommand = new Command((obj) =>
        {
            App.Current.Logout();
        }));

        ICommand _SubmitCommand;
        public ICommand SubmitCommand => _SubmitCommand ?? (_SubmitCommand = new Command((obj) =>
        {
            App.FirebaseAnalytic.TrackEvent(EventName.CONTRIBUTE, EventKey.USER_ACTION, "SUBMIT_CONTRIBUTION");
            
            string to = "contribute@contributions.example";
            string subject = "[Contribute]";
            
            // A signed-in user sends the unmodified name stored by GetUser, not the upper-cased
            // LoginUsername. A guest sends whatever was typed into Name.
            string name = App.Current.IsLogin ? _LoginNameRaw : this.Name;
            string age = string.Empty;
            // Age stays an empty string unless GetUser stored a birth date.
            if (_UserBirthDate is DateTime _birthDate)
            {
                var today = DateTime.Now;
                // Calculate the age.
                var age_temp = today.Year - _birthDate.Year;
                // One year is subtracted when this year's birthday is still ahead. For someone
                // born in June and checked in March thirty years later, age_temp is 30. Today
                // minus 30 years falls in March of the birth year, and the birth date is later
                // than that, so the age becomes 29.
                if (_birthDate > today.AddYears(-age_temp)) age_temp--;
                age = age_temp.ToString();
            }
            string country = App.Current.IsLogin ? _CountryLogin : this.Country;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Name: " + name);
            sb.AppendLine("Age: " + age);
            sb.AppendLine("Country: " + country);
            sb.AppendLine("Message:");
            sb.AppendLine(_Message);
            // The body is the builder's text, with one line per field and the message on its own
            // lines. The mail app opens through Launcher.
            var mailTo = $"mailto:{to}?subject={subject}&body={sb}";
            Launcher.OpenAsync(new Uri(mailTo));
        }));
        #endregion

        public async Task GenerateCountries()
        {
            if (Countries.ToList().Any())
            {
                await GetUser();
                return;
            }
            // The embedded JSON is read and parsed on a worker thread. If the resource is absent,
            // the null stream makes the StreamReader constructor throw, and this task faults.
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
                // The list is checked again because another call may have filled it while the file
                // was being read, and this keeps entries from being added twice. GetUser runs only
                // after this point so it can map the stored country to a name.
                if (!Countries.ToList().Any())
                    Countries.AddRange(countries.Result);
                await GetUser();
            });
        }

        /// <summary>
        /// Fetches the contribute page and turns it into the banner URL and a web view source. A
        /// null result still ends loading with IsVisible true and nothing set. If AppContent is
        /// empty, FirstOrDefault gives null and Insert throws; the catch then only clears IsBusy,
        /// so the view stays hidden.
        /// </summary>
        public async Task GetText()
        {
            try
            {
                var result = await _PageService.GetContributeContent();
                if (result != null)
                {
                    ImageUrl = result.Page.ThumbnailImages.Full.Url;
                    var htmlContent = result.Page.CustomFields.AppContent.FirstOrDefault();
                    // Prepending a head with two stylesheet links styles the fetched HTML. The
                    // relative hrefs resolve against the BaseUrl below, which comes from the
                    // platform's IBaseUrl implementation.
                    htmlContent = htmlContent.Insert(0, @"<head> <link rel=""stylesheet"" href=""default.css"">
                                                            <link rel=""stylesheet"" href=""static.css""></head>");
                    WebViewSource = new HtmlWebViewSource
                    {
                        Html = htmlContent,
                        BaseUrl = DependencyService.Get<IBaseUrl>().Get()
                    };
                }
                IsBusy = false;
                IsVisible = true;
            }
            catch (Exception e)
            {
                IsBusy = false;
            }
        }
        
        /// <summary>
        /// Collects one message per failed check and shows them together in a single alert. Name,
        /// country and email are checked only for guests. A country must exactly match some
        /// CountryName in Countries, so while the list is empty every country fails.
        /// </summary>
        private bool ValidateInput()
        {
            StringBuilder sb = new StringBuilder();
            var isValid = true;
            if (!App.Current.IsLogin)
            {
                if (string.IsNullOrWhiteSpace(_Name))
                {
                    sb.AppendLine("Name cannot be blank");
                    isValid = false;
                }
                if (string.IsNullOrWhiteSpace(_Country))
                {
                    sb.AppendLine("Country cannot be blank");
                    isValid = false;
                }
                else if (!_Countries.Select(x => x.CountryName).Contains(_Country))
                {
                    sb.AppendLine("Country is not valid");
                    isValid = false;
                }
                if (string.IsNullOrWhiteSpace(_Email))
                {
                    sb.AppendLine("Email cannot be blank");
                    isValid = false;
                }
                else if (!ParseHelper.IsValidEmail(_Email))
                {
                    sb.AppendLine("Email is not valid");
                    isValid = false;
                }
            }
            if (string.IsNullOrWhiteSpace(_Message))
            {
                sb.AppendLine("Message cannot be blank");
                isValid = false;
            }
            
            if (!isValid)
            {
                App.Current.MainPage.DisplayAlert("Error", sb.ToString(), "OK");
            }
            return isValid;
        }
        
        /// <summary>
        /// For a signed-in user, the locally stored user is used first, and GetCurrentUser(false)
        /// is tried only when that is null. If both are null, nothing is set. Any exception is
        /// swallowed, so fields assigned before the failure keep their new values.
        /// </summary>
        public async Task GetUser()
        {
            if(App.Current.IsLogin)
            {
                try
                {
                    UserTable user = await _UserService.GetCurrentUserLocally();
                    if (user == null)
                        user = await _UserService.GetCurrentUser(false);
                    if (user == null) return;
                    LoginUsername = $"{user.Name.ToUpper()}";
                    _LoginNameRaw = user.Name;
                    // The email comes from secure storage under the user_email key, not from the
                    // user record.
                    LoginEmail = CrossSecureStorage.Current.GetValue("user_email");
                    _CountryLogin = user.Country.ToCountryName(Countries.ToList());
                    _UserBirthDate = user.BirthDate;
                    SignOutText = $"Not {user.Name}? Log Out";
                }
                catch (Exception e)
                {
                }
            }
            else
            {
                LoginUsername = $"Guest";
                LoginEmail = "";
            }
        }        
    }
}
