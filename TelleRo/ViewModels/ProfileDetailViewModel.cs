/*
 * Backs a profile edit form. It loads a country list from an embedded JSON resource and fills the
 * form from the stored user, falling back to the service. It lets the user take, pick or remove a
 * profile picture, and saves the result through UserService. The constructor starts
 * GenerateCountries in the background, and that method fills Countries before calling GetUser, so
 * the user's stored country can be turned into a display name. Picture actions set _File and
 * _IsProfilePictureChanged, which SaveCommand reads to decide whether to upload a new image, send
 * an empty avatar, or pass along the Full value of a freshly created Media. A successful save is
 * broadcast as "UpdateProfile" and the screen goes back.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using Plugin.Media;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Acr.UserDialogs;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Tables;
using TelleRo.Helpers;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;
using Plugin.SecureStorage;

namespace TelleRo.ViewModels
{
    public class ProfileDetailViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// The same service instance reads the current user and saves profile and picture changes.
        /// </summary>
        private readonly UserService _UserService = new UserService();
        /// <summary>
        /// Shown until ParseUserData finds an avatar URL or the user takes or picks a photo.
        /// </summary>
        private ImageSource _ProfilePicture = ImageSource.FromFile("default_avatar_without_text.png");
        /// <summary>
        /// Name and Email are read from secure storage when the object is built; GetUser later
        /// overwrites Name but never Email.
        /// </summary>
        private string _Name = CrossSecureStorage.Current.GetValue("user_name");
        /// <summary>
        /// Holds the photo last taken or picked. ResetProfilePicture sets it to null, and
        /// SaveCommand reads a null file with the change flag set as a request to clear the avatar.
        /// </summary>
        private MediaFile _File;
        /// <summary>
        /// Set by every picture action; while it is false, SaveCommand neither uploads nor clears
        /// the avatar.
        /// </summary>
        private bool _IsProfilePictureChanged;
        /// <summary>
        /// Holds the avatar URL as last loaded or saved; ChangePictureCommand compares it with the
        /// email's gravatar.
        /// </summary>
        private string _Avatar;
        private string _Country;
        private string _Gender;
        private DateTime? _BirthDate;
        private string _Email = CrossSecureStorage.Current.GetValue("user_email");
        /// <summary>
        /// Used three ways: to map stored countries to names on load, to map names back to codes on
        /// save, and to validate the chosen country.
        /// </summary>
        private ObservableRangeCollection<Country> _Countries = new ObservableRangeCollection<Country>();
        #endregion

        #region Properties
        public ImageSource ProfilePicture {
            get => _ProfilePicture;
            set {
                SetProperty(ref _ProfilePicture, value);
            }
        }
        public string Name {
            get => _Name;
            set {
                SetProperty(ref _Name, value);
            }
        }
        public string Country {
            get => _Country;
            set {
                SetProperty(ref _Country, value);
            }
        }
        public string Gender {
            get => _Gender;
            set {
                SetProperty(ref _Gender, value);
            }
        }
        public DateTime? BirthDate {
            get => _BirthDate;
            set {
                SetProperty(ref _BirthDate, value);
            }
        }
        public string Email {
            get => _Email;
            set {
                SetProperty(ref _Email, value);
            }
        }

        public ObservableRangeCollection<Country> Countries {
            get => _Countries;
            set {
                SetProperty(ref _Countries, value);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        ICommand _ChangePictureCommand;
        public ICommand ChangePictureCommand =>
            _ChangePictureCommand ?? (_ChangePictureCommand = new Command(async () =>{
                string[] actions;
                var currentAvatar = _Avatar;
                // A URI picture's address takes precedence over _Avatar; a taken or picked photo
                // is a stream source, so _Avatar is used instead.
                if (_ProfilePicture is UriImageSource pictureUri)
                {
                    currentAvatar = pictureUri.Uri.AbsoluteUri;
                }
                // No current picture, or the email's gravatar, means no custom photo is set, so
                // only the two capture options are listed.
                if (currentAvatar == null || currentAvatar.Equals(ParseHelper.ToGravatar(CrossSecureStorage.Current.GetValue("user_email")), StringComparison.OrdinalIgnoreCase)){
                    actions = new string[] { "Take Photo", "Choose from Library" };
                } else {
                    actions = new string[] { "Remove Profile Picture", "Take Photo", "Choose from Library" };
                }
                // Choosing Cancel matches none of the three labels below, so nothing changes.
                var action = await UserDialogs.Instance.ActionSheetAsync(null, "Cancel", null, null, actions);
                if (action.Equals("Take Photo", StringComparison.OrdinalIgnoreCase))
                {
                    await TakePictureFromCamera();
                }
                else if (action.Equals("Choose from Library", StringComparison.OrdinalIgnoreCase))
                {
                    await TakePictureFromPhotos();
                }
                else if (action.Equals("Remove Profile Picture", StringComparison.OrdinalIgnoreCase))
                {
                    // Removal changes only local state; the server sees it when the user saves.
                    ResetProfilePicture();
                }
            }));

        ICommand _SaveCommand;
        public ICommand SaveCommand =>
            _SaveCommand ?? (_SaveCommand = new Command(async () =>
            {
                try
                {
                    // Validation runs before the loader appears, so failing input only shows the
                    // collected messages.
                    var validation = IsInputValid();
                    if (!validation.Item1)
                    {
                        await UserDialogs.Instance.AlertAsync(validation.message, "Error", "OK");
                        return;
                    }
                    // Full stays as a new Media leaves it unless an upload fills it or a removal
                    // sets it to an empty string.
                    var avatar = new Media();
                    UserDialogs.Instance.ShowLoading("Loading...");
                    var user = await _UserService.GetCurrentUserLocally();
                    if (_IsProfilePictureChanged)
                    {
                        if (_File != null)
                        {
                            // The upload name is the user's name followed by a fresh GUID, so
                            // repeated uploads get distinct names. The stream is rotated for
                            // external storage first.
                            avatar = await _UserService.UpdateProfilePicture(_File.GetStreamWithImageRotatedForExternalStorage(), user.Name + Guid.NewGuid().ToString());
                            if (!string.IsNullOrWhiteSpace(avatar.Full))
                            {
                                App.FirebaseAnalytic.TrackEvent(EventName.PROFILE, EventKey.USER_RESULT, "CHANGE_PICTURE_SUCCESS");
                            }
                        }
                        else
                        {
                            // After ResetProfilePicture there is no file, so an empty string is
                            // sent as the avatar.
                            avatar.Full = "";
                        }
                    }
                    // Maps the displayed country name back to its code, ignoring case.
                    var countryCode = _Countries.FirstOrDefault(x => x.CountryName.Equals(_Country, StringComparison.InvariantCultureIgnoreCase)).CountryCode;
                    var update = new UserRegistration()
                    {
                        Birthday = _BirthDate,
                        Country = _Country,
                        CountryCode = countryCode,
                        Email = _Email,
                        Gender = _Gender,
                        Username = _Name,
                    };
                    // Sends the form fields together with the avatar value chosen above.
                    var saveProfile = await _UserService.UpdateProfile(update, avatar.Full);
                    // Keeps _Avatar in step with the server, so the next ChangePictureCommand
                    // offers or hides "Remove Profile Picture" correctly.
                    _Avatar = saveProfile.Avatar;
                    UserDialogs.Instance.HideLoading();
                    if (saveProfile != null)
                    {
                        // Subscribers listening on App.Current for "UpdateProfile" receive the
                        // saved profile.
                        MessagingCenter.Send(App.Current, "UpdateProfile", saveProfile);
                        App.FirebaseAnalytic.TrackEvent(EventName.PROFILE, EventKey.USER_RESULT, "EDIT_PROFILE_SUCCESS");
                        App.HomePage.BackButtonPressed();
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await UserDialogs.Instance.AlertAsync("Save failed", "Error", "OK");
                    }
                }
                catch (Exception e)
                {
                    // Any exception in the flow, including an upload failure, hides the loader and
                    // shows the same generic message.
                    UserDialogs.Instance.HideLoading();
                    await UserDialogs.Instance.AlertAsync("Save failed", "Error", "OK");
                }
            }));

        #endregion

        /// <summary>
        /// The task is not awaited, so the form can briefly show the secure-storage name before the
        /// user data arrives.
        /// </summary>
        public ProfileDetailViewModel()
        {
            Task.Run(async () => { await GenerateCountries(); });
        }

        public async Task GenerateCountries()
        {
            // When countries are already loaded, only the user data is refreshed.
            if (Countries.ToList().Any())
            {
                await GetUser();
                return;
            }
            // Reads and parses the embedded resource off the calling thread; the continuation then
            // stores the list and loads the user.
            await Task.Run(() => {
                var assembly = typeof(ProfileDetailViewModel).GetTypeInfo().Assembly;
                Stream stream = assembly.GetManifestResourceStream("TelleRo.countrylist.json");
                var text = "";
                using (var reader = new System.IO.StreamReader(stream))
                {
                    text = reader.ReadToEnd();
                }
                return JsonConvert.DeserializeObject<List<Country>>(text);
            }).ContinueWith(async (countries) => {
                // Checked again so that two overlapping runs do not add the list twice.
                if (!Countries.ToList().Any())
                {
                    Countries.AddRange(countries.Result);
                }
                // Runs only after Countries is filled, so ToCountryName in ParseUserData has
                // entries to match.
                await GetUser();
            });
        }

        /// <summary>
        /// Prefers the locally stored user and queries the service only when none is stored; any
        /// exception is swallowed and the form keeps its values.
        /// </summary>
        private async Task GetUser()
        {
            try
            {
                var user = await _UserService.GetCurrentUserLocally();
                if (user == null) {
                    user = await _UserService.GetCurrentUser();
                }
                ParseUserData(user);
            }
            catch
            {
            }
        }

        private void ParseUserData(UserTable user)
        {
            // A missing user leaves the form unchanged.
            if (user == null)
            {
                return;
            }
            Name = user.Name;
            Country = user.Country.ToCountryName(Countries.ToList());
            //Gender
            var gender = user.Gender;
            if (!string.IsNullOrWhiteSpace(gender))
            {
                // Upper-cases only the first character, so "male" becomes "Male" and the rest
                // keeps its case.
                gender = char.ToUpper(gender[0]) + gender.Substring(1);
                Gender = gender;
            }
            BirthDate = user.BirthDate;
            _Avatar = user.Avatar;
            // A blank avatar keeps whatever picture is already shown.
            if (!string.IsNullOrWhiteSpace(user.Avatar))
            {
                ProfilePicture = ImageSource.FromUri(new Uri(user.Avatar));
            }
        }

        #region Picture Methods
        /// <summary>
        /// Requests the permission only when it is not already granted, and returns true only if
        /// the final status is Granted.
        /// </summary>
        private async Task<bool> CheckCameraPermissions()
        {
             var statusCamera = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Camera);
            if (statusCamera != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Camera);
                statusCamera = results[Permission.Camera];
            }

            if (statusCamera == PermissionStatus.Granted)
            {
                return true;
            }

            return false;
        }

        private async Task TakePictureFromCamera()
        {
            if (await CheckCameraPermissions())
            {
                try
                {
                    var media = CrossMedia.Current;
                    // Uses the front camera at quality 80 and limits the larger side to 150
                    // pixels; the file name embeds the current local time.
                    var file = await media.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        Directory = "Sample",
                        Name = $"Photo-{DateTime.Now}.jpg",
                        DefaultCamera = CameraDevice.Front,
                        CompressionQuality = 80,
                        MaxWidthHeight = 150,
                        PhotoSize = PhotoSize.MaxWidthHeight
                    });
                    _File = file;
                    // A null result returns before the picture or the change flag is updated.
                    if (_File == null)
                        return;

                    // The factory reads _File each time the image source opens a stream.
                    ProfilePicture = ImageSource.FromStream(() =>
                    {
                        return _File.GetStream();
                    });
                    _IsProfilePictureChanged = true;
                }
                catch (Exception e)
                {
                    await UserDialogs.Instance.AlertAsync("Unable to access camera", "Error", "OK");
                }
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("Unable to access camera", "Permission Denied", "OK");
            }
        }

        /// <summary>
        /// Uses the same check-then-request pattern as the camera permission, here for storage.
        /// </summary>
        private async Task<bool> CheckStoragePermissions()
        {
            var photoStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
            if (photoStatus != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                photoStatus = results[Permission.Storage];
            }

            if (photoStatus == PermissionStatus.Granted)
            {
                return true;
            }

            return false;
        } 

        private void ResetProfilePicture()
        {
            // Shows the gravatar for the stored email in place of a custom photo.
            ProfilePicture = ImageSource.FromUri(new Uri(ParseHelper.ToGravatar(CrossSecureStorage.Current.GetValue("user_email"))));
            _File = null;
            _IsProfilePictureChanged = true;
        }

        private async Task TakePictureFromPhotos()
        {
            if (await CheckStoragePermissions())
            {
                try
                {
                    // Uses the same quality 80 and 150-pixel limit as the camera path.
                    var filePickMedia = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions()
                    {
                        CompressionQuality = 80,
                        MaxWidthHeight = 150,
                        PhotoSize = PhotoSize.MaxWidthHeight
                    });
                    _File = filePickMedia;
                    if (_File == null)
                        return;

                    ProfilePicture = ImageSource.FromStream(() =>
                    {
                        return _File.GetStream();
                    });
                    _IsProfilePictureChanged = true;
                }
                catch (Exception e)
                {
                    await UserDialogs.Instance.AlertAsync("Unable to access photos", "Error", "OK");
                }
            }
            else
            {
                await UserDialogs.Instance.AlertAsync("Unable to access photos", "Permission Denied", "OK");
            }
        } 
        #endregion

        /// <summary>
        /// Collects every failed rule on its own line instead of stopping at the first, and the
        /// whole text is shown in one alert.
        /// </summary>
        private (bool, string message) IsInputValid()
        {
            bool validate = true;
            StringBuilder sb = new StringBuilder();
            if (string.IsNullOrWhiteSpace(_Name))
            {
                sb.AppendLine("Name cannot be blank");
                validate = false;
            }
            // A blank country and an unknown one give different messages; the name must equal a
            // loaded CountryName exactly, including case.
            if (string.IsNullOrWhiteSpace(_Country))
            {
                sb.AppendLine("Country cannot be blank");
                validate = false;
            }
            else if (!_Countries.Select(x => x.CountryName).Contains(_Country))
            {
                sb.AppendLine("Country is not valid");
                validate = false;
                // Clearing the bound property empties the country field, so the user has to choose
                // again.
                Country = null;
            }
            if (string.IsNullOrWhiteSpace(_Gender))
            {
                sb.AppendLine("Gender cannot be blank");
                validate = false;
            }
            return (validate, sb.ToString());
        }
    }
}
