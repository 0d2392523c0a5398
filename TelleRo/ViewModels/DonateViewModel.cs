/*
 * Loads the donation page from PageService, shows its banner image and HTML in a web view, and
 * opens a donation link from the same content in the browser when the give action runs. The
 * constructor sets the busy and hidden state and starts GetText without awaiting it. Because of
 * that, DonateCommand can run before DonateUrl is known, in which case it only records the
 * analytics event.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TelleRo.Models;
using TelleRo.NativeFeatures;
using TelleRo.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class DonateViewModel : BaseViewModel
    {
        PageService _PageService = new PageService();

        public DonateViewModel()
        {
            IsBusy = true;
            IsVisible = false;
            GetText();
        }
        
        #region Properties
        bool _IsVisible;
        public bool IsVisible
        {
            get => _IsVisible;
            set => SetProperty(ref _IsVisible, value);
        }

        string _ImageUrl;
        public string ImageUrl
        {
            get => _ImageUrl;
            set => SetProperty(ref _ImageUrl, value);
        }

        /// <summary>
        /// Taken from the first DonatePageLink entry of the loaded page. It stays null until
        /// GetText gets that far.
        /// </summary>
        string _DonateUrl;
        public string DonateUrl
        {
            get => _DonateUrl;
            set => SetProperty(ref _DonateUrl, value);
        }

        HtmlWebViewSource _WebViewSource;
        public HtmlWebViewSource WebViewSource
        {
            get => _WebViewSource;
            set => SetProperty(ref _WebViewSource, value);
        }

        ICommand _DonateCommand;
        public ICommand DonateCommand => _DonateCommand ?? (_DonateCommand = new Command((obj) =>
        {
            App.FirebaseAnalytic.TrackEvent(EventName.DONATE, EventKey.USER_ACTION, "GIVE_BUTTON_CLICK");
            // Nothing opens while DonateUrl is unset because the content did not load.
            if (string.IsNullOrWhiteSpace(DonateUrl))
                return;
            Browser.OpenAsync(new Uri(DonateUrl));
        }));
        #endregion
        
        /// <summary>
        /// A null result ends loading with IsVisible true and no image, HTML or link set.
        /// </summary>
        public async Task GetText()
        {
            try
            {
                var result = await _PageService.GetDonateContent();
                if (result != null)
                {
                    ImageUrl = result.Page.ThumbnailImages.Full.Url;
                    var htmlContent = result.Page.CustomFields.AppContent.FirstOrDefault();
                    htmlContent = htmlContent.Insert(0, @"<head> <link rel=""stylesheet"" href=""default.css"">
                                                            <link rel=""stylesheet"" href=""static.css""></head>");
                    WebViewSource = new HtmlWebViewSource
                    {
                        Html = htmlContent,
                        BaseUrl = DependencyService.Get<IBaseUrl>().Get()
                    };
                    // This is assigned after WebViewSource, so an empty DonatePageLink list throws
                    // only once the HTML is already set. The catch then clears IsBusy, IsVisible
                    // stays false, and DonateUrl stays unset.
                    DonateUrl = result.Page.CustomFields.DonatePageLink[0];
                }
                IsBusy = false;
                IsVisible = true;
            }
            catch (Exception e)
            {
                IsBusy = false;
            }
        }
    }
}
