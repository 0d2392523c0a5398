/*
 * Collects the first registration step (name, country, gender and birthday) and passes it on as a
 * UserRegistration to the second page. Each property setter also writes to the matching
 * App.Current field, and the constructor reads those fields back, so what was typed is kept when
 * the page is left and reopened. The country list is loaded from an embedded JSON resource by
 * GenerateCountries. Validation accepts only a country whose name is in that list, so
 * GenerateCountries must have finished before NextCommand can succeed. NextCommand runs
 * IsInputValid, looks up the country code and opens the next page modally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Newtonsoft.Json;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Views;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class RegisterFirstViewModel : BaseViewModel
    {
        private readonly INavigation _Navigation;

        public RegisterFirstViewModel(INavigation navigation)
        {
            _Navigation = navigation;
            Username = App.Current.Name;
            Country = App.Current.Country;
            Gender = App.Current.Gender;
            Birthday = App.Current.BirthDate;
        }

        #region DATA

        private ObservableRangeCollection<Country> _Countries = new ObservableRangeCollection<Country>();

        /// <summary>
        /// Returns at once when the list already has entries. Otherwise it reads and parses the
        /// resource on a worker thread and adds the result on the main thread, where the bound
        /// collection is changed.
        /// </summary>
        public async Task GenerateCountries()
        {
            if (Countries.ToList().Any())
            {
                return;
            }

            await Task.Run(() =>
            {
                // The name must match the embedded JSON file's namespace-qualified resource name.
                Stream fileStream = typeof(RegisterFirstViewModel).GetTypeInfo().Assembly
                    .GetManifestResourceStream("TelleRo.countrylist.json");
                string fileContent = "";
                using (StreamReader reader = new StreamReader(fileStream))
                {
                    fileContent = reader.ReadToEnd();
                }

                return JsonConvert.DeserializeObject<List<Country>>(fileContent);
            }).ContinueWith(countries => Device.BeginInvokeOnMainThread(() =>
            {
                // Checked again because a second call can start before the first one finishes
                // adding, which would otherwise add the list twice; on the main thread the two
                // calls add one after the other.
                if (!Countries.ToList().Any())
                {
                    Countries.AddRange(countries.Result);
                }
            }));
        }

        public string SelectedCountryCode { get; set; }
        #endregion

        (bool, string) IsInputValid()
        {
            // Each failed check adds its own line, so a blank name and a blank country give a
            // two-line message; isValid stays true only if no check fails.
            bool isValid = true;
            var sb = new System.Text.StringBuilder();
            if (string.IsNullOrWhiteSpace(_Username))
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
                Country = null;
            }

            return (isValid, sb.ToString());
        }


        #region VARIABLE

        private string _Username;
        private string _Country;
        private string _Gender;
        private DateTime? _Birthday;

        #endregion

        #region PROPERTY

        public string Username
        {
            get => _Username;
            set
            {
                App.Current.Name = value;
                SetProperty(ref _Username, value);
            }
        }

        public string Country
        {
            get => _Country;
            set
            {
                App.Current.Country = value;
                SetProperty(ref _Country, value);
            }
        }

        public string Gender
        {
            get => _Gender;
            set
            {
                App.Current.Gender = value;
                SetProperty(ref _Gender, value);
            }
        }

        public DateTime? Birthday
        {
            get => _Birthday;
            set
            {
                App.Current.BirthDate = value;
                SetProperty(ref _Birthday, value);
            }
        }

        public ObservableRangeCollection<Country> Countries
        {
            get => _Countries;
            set => SetProperty(ref _Countries, value);
        }

        #endregion

        #region COMMAND

        private ICommand _NextCommand;

        public ICommand NextCommand => _NextCommand = _NextCommand ?? new Command(async () =>
        {
            var (isInputValid, message) = IsInputValid();
            if (isInputValid)
            {
                // Validation has already found an exact name match, so First finds that entry
                // here.
                string code = _Countries.First(x => x.CountryName.Equals(_Country, StringComparison.OrdinalIgnoreCase)).CountryCode;
                var registration = new UserRegistration
                {
                    Birthday = _Birthday,
                    Country = _Country,
                    CountryCode = code,
                    Gender = _Gender,
                    Username = _Username,
                };
                // The event is tracked only after validation passes, so failed attempts send none.
                App.FirebaseAnalytic.TrackEvent(EventName.REGISTER, EventKey.USER_ACTION, "REGISTER_PROCESS_1_CLICK");
                // The next page receives this registration object and fills in more of it.
                await _Navigation.PushModalAsync(new RegisterSecondPage(registration));
            }
            else
            {
                // All collected validation lines are shown in one alert.
                await UserDialogs.Instance.AlertAsync(message, "Error", "OK");
            }
        });

        #endregion
    }
}
