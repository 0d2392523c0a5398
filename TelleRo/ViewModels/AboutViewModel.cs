/*
 * Backs an about screen that shows page HTML plus the current user's name and email, and offers
 * social links and a contact email. The constructor hides the content, marks the model busy, then
 * starts two loads without waiting for them. GetText fetches the page HTML, and GenerateCountries
 * fills the country list before calling GetUser. GetUser has to run after the countries are in
 * place, because it turns the user's country into a name using that list. The stored user name and
 * country name are later used to prefill the contact email body.
 */
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.NativeFeatures;
using TelleRo.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.SecureStorage;
using Newtonsoft.Json;

namespace TelleRo.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        /// <summary>
        /// Country name of the logged-in user, set by GetUser from the user's country value and the
        /// Countries list. Only SendEmailCommand reads it.
        /// </summary>
        private string _CountryLogin;

        /// <summary>
        /// The user name as stored, without the upper-casing applied to LoginUsername. It goes into
        /// the email body.
        /// </summary>
        private string _LoginNameRaw;

        private bool _IsVisible;

        private bool _IsLoading;

        private string _ImageUrl;

        private string _Content;

        private HtmlWebViewSource _WebViewSource;

        private string _LoginEmail;

        private string _LoginUsername;

        private string _Name;

        private string _Country;

        private ICommand _OpenTwitterCommand;

        private ICommand _OpenFacebookCommand;

        private ICommand _OpenInstagramCommand;

        private ICommand _OpenWhatsappCommand;

        private ICommand _SendEmailCommand;

        private readonly PageService _PageService = new PageService();

        private readonly UserService _UserService = new UserService();

        private ObservableRangeCollection<Country> _Countries = new ObservableRangeCollection<Country>();

        public AboutViewModel()
        {
            // Content stays hidden and the busy flag stays set until GetText finishes. GetText
            // then clears IsBusy and sets IsVisible.
            IsVisible = false;
            IsBusy = true;
            // A constructor cannot await, so both loads run in the background and overlap.
            GetText();
            GenerateCountries();
        }


        public async Task GenerateCountries()
        {
            // Once the countries are loaded, the embedded resource is not read again. Only the
            // user details are refreshed.
            if (Countries.ToList().Any())
            {
                await GetUser();
                return;
            }

            // Reading and parsing the JSON runs on a thread-pool task. The continuation receives
            // the finished task, and its Result holds the parsed list.
            await Task.Run(() =>
            {
                // The resource is looked up in the assembly that holds ProfileDetailViewModel, so
                // the file must stay embedded there under the name "TelleRo.countrylist.json".
                var assembly = typeof(ProfileDetailViewModel).GetTypeInfo().Assembly;
                var stream = assembly.GetManifestResourceStream("TelleRo.countrylist.json");
                var text = "";
                using (var reader = new System.IO.StreamReader(stream))
                {
                    text = reader.ReadToEnd();
                }

                return JsonConvert.DeserializeObject<List<Country>>(text);
            }).ContinueWith(async countries =>
            {
                // Checked again because another call may have filled the list while the resource
                // was being read. This keeps countries from being added twice.
                if (!Countries.ToList().Any())
                {
                    Countries.AddRange(countries.Result);
                }
                // Called only after the list is filled, so the country lookup in GetUser has data
                // to work with.
                await GetUser();
            });
        }

        public async Task GetText()
        {
            try
            {
                // A null result sets nothing, but the flags below still run. The page is then
                // shown with no image or HTML.
                var aboutContent = await _PageService.GetAboutContent();

                if (aboutContent != null)
                {
                    ImageUrl = aboutContent.Page.ThumbnailImages.Full.Url;
                    // Only the first AppContent entry is displayed.
                    var content = aboutContent.Page.CustomFields.AppContent[0];

                    // Prepends a head element that links two stylesheets by relative path. BaseUrl
                    // below gives the location those paths are resolved against.
                    content = content.Insert(0, "<head> <link rel=\"stylesheet\" href=\"default.css\">\n" +
                                                            "                                                            <link rel=\"stylesheet\" href=\"static.css\"></head>");

                    WebViewSource = new HtmlWebViewSource
                    {
                        Html = content,
                        BaseUrl = DependencyService.Get<IBaseUrl>().Get()
                    };
                }

                IsBusy = false;
                IsVisible = true;
            }
            catch (Exception e)
            {
                // On failure IsVisible is never set, so the content stays hidden while the busy
                // indicator goes away.
                IsBusy = false;
                LoggingService.Instance.LogWithCurrentMethodName(new Dictionary<string, string>()
                {
                    {"Payload1", e.ToString()}
                });
            }
        }

        public async Task GetUser()
        {
            if (App.Current.IsLogin)
            {
                try
                {
                    // The locally stored user is tried first. The remote call runs only when
                    // nothing is stored.
                    var user = await _UserService.GetCurrentUserLocally();

                    if (user == null)
                    {
                        user = await _UserService.GetCurrentUser();
                    }

                    if (user == null)
                    {
                        // With no user at all, the login fields keep their previous values.
                        return;
                    }

                    LoginUsername = user.Name.ToUpper();
                    _LoginNameRaw = user.Name;
                    // Read from the same secure-storage key that AccountSummaryViewModel writes
                    // after a successful registration.
                    LoginEmail = CrossSecureStorage.Current.GetValue("user_email");

                    _CountryLogin = ParseHelper.ToCountryName(user.Country, Countries.ToList());
                }
                catch (Exception e)
                {
                    IsBusy = false;
                    LoggingService.Instance.LogWithCurrentMethodName(new Dictionary<string, string>()
                    {
                        {"Payload1", e.ToString()}
                    });
                }
            }
            else
            {
                // The guest branch leaves _LoginNameRaw and _CountryLogin untouched.
                // SendEmailCommand uses Name and Country for guests instead.
                LoginUsername = "Guest";
                LoginEmail = "";
            }
        }

        public bool IsVisible
        {
            get => _IsVisible;
            set => SetProperty(ref _IsVisible, value);
        }

        public bool IsLoading
        {
            get => _IsLoading;
            set => SetProperty(ref _IsLoading, value);
        }

        public string ImageUrl
        {
            get => _ImageUrl;
            set => SetProperty(ref _ImageUrl, value);
        }

        public string Content
        {
            get => _Content;
            set => SetProperty(ref _Content, value);
        }

        public HtmlWebViewSource WebViewSource
        {
            get => _WebViewSource;
            set => SetProperty(ref _WebViewSource, value);
        }

        public string LoginEmail
        {
            get => _LoginEmail;
            set => SetProperty(ref _LoginEmail, value);
        }

        public string LoginUsername
        {
            get => _LoginUsername;
            set => SetProperty(ref _LoginUsername, value);
        }

        public string Name
        {
            get => _Name;
            set => SetProperty(ref _Name, value);
        }

        public string Country
        {
            get => _Country;
            set => SetProperty(ref _Country, value);
        }

        public ObservableRangeCollection<Country> Countries
        {
            get => _Countries;
            set => SetProperty(ref _Countries, value);
        }

        /// <summary>
        /// Each command is built on first access and cached in its field, so later bindings get the
        /// same instance.
        /// </summary>
        public ICommand OpenTwitterCommand => _OpenTwitterCommand ?? (_OpenTwitterCommand = new Command(obj =>
                                                  {
                                                      App.FirebaseAnalytic.TrackEvent(EventName.ABOUT, EventKey.USER_ACTION, "TWITTER_CLICK");
                                                      Launcher.OpenAsync(new Uri("https://www.twitter.com/ministry_example"));
                                                  }));

        public ICommand OpenFacebookCommand => _OpenFacebookCommand ?? (_OpenFacebookCommand = new Command(obj =>
                                                   {
                                                       App.FirebaseAnalytic.TrackEvent(EventName.ABOUT, EventKey.USER_ACTION, "FACEBOOK_CLICK");
                                                       Launcher.OpenAsync(new Uri("https://www.facebook.com/ministryexample"));
                                                   }));

        public ICommand OpenInstagramCommand => _OpenInstagramCommand ?? (_OpenInstagramCommand = new Command(obj =>
                                                    {
                                                        App.FirebaseAnalytic.TrackEvent(EventName.ABOUT, EventKey.USER_ACTION, "INSTAGRAM_CLICK");
                                                        Launcher.OpenAsync(new Uri("https://www.instagram.com/ministry_example/?hl=en"));
                                                    }));

        public ICommand OpenWhatsappCommand => _OpenWhatsappCommand ?? (_OpenWhatsappCommand = new Command(obj =>
                                                    {
                                                        App.FirebaseAnalytic.TrackEvent(EventName.ABOUT, EventKey.USER_ACTION, "WHATSAPP_CLICK");
                                                        Launcher.OpenAsync(new Uri("https://ministry.example/subscribe/#whatsapp"));
                                                    }));

        public ICommand SendEmailCommand => _SendEmailCommand ?? (_SendEmailCommand = new Command(obj =>
                                                {
                                                    var toEmail = "contribute@ministry.example";
                                                    var subject = "[Contact Us]";
                                                    // A logged-in user's stored name and country are
                                                    // used. A guest gets whatever is bound to Name and
                                                    // Country.
                                                    var name = App.Current.IsLogin ? _LoginNameRaw : _Name;
                                                    var country = App.Current.IsLogin ? _CountryLogin : _Country;

                                                    var builder = new StringBuilder();
                                                    builder.AppendLine("Name: " + name);
                                                    builder.AppendLine("Country: " + country);
                                                    builder.AppendLine("Message:");

                                                    // The body is three lines from AppendLine. For name
                                                    // "Ana" and country "Chile" it reads "Name: Ana",
                                                    // "Country: Chile", "Message:", each followed by a
                                                    // line break.
                                                    Launcher.OpenAsync(new Uri("mailto:" + toEmail + "?subject=" + subject + "&body=" + builder));
                                                }));

    }
}
