/*
 * Loads the creative guidelines page from PageService and exposes its banner image URL and HTML
 * for a web view. The constructor marks the view busy and hidden, then starts GetText without
 * awaiting it. GetText clears IsBusy when it ends and shows the view only if no exception was
 * thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using TelleRo.Models;
using TelleRo.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class CreativeGuidelinesViewModel : BaseViewModel
    {
        PageService _PageService = new PageService();

        public CreativeGuidelinesViewModel()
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

        HtmlWebViewSource _WebViewSource;
        public HtmlWebViewSource WebViewSource
        {
            get => _WebViewSource;
            set => SetProperty(ref _WebViewSource, value);
        }

        /// <summary>
        /// Name, Email, Country and Message are only stored and raised as property changes. Nothing
        /// in this class reads them.
        /// </summary>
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
        #endregion
        
        /// <summary>
        /// A null result still reveals the view, but with no image or HTML. If the first AppContent
        /// entry is null, Insert throws, and the catch only clears IsBusy, which leaves the view
        /// hidden.
        /// </summary>
        public async Task GetText()
        {
            try
            {
                var result = await _PageService.GetCreativeGuidelinesContent();
                if (result != null)
                {
                    ImageUrl = result.Page.ThumbnailImages.Full.Url;
                    var htmlContent = result.Page.CustomFields.AppContent.FirstOrDefault();
                    // The prepended head links two stylesheets by relative href. These resolve
                    // against the base URL that the platform's IBaseUrl service supplies below.
                    htmlContent = htmlContent.Insert(0, @"<head> <link rel=""stylesheet"" href=""default.css"">
                                                            <link rel=""stylesheet"" href=""static.css""></head>");
                    WebViewSource = new HtmlWebViewSource
                    {
                        Html = htmlContent,
                        BaseUrl = DependencyService.Get<NativeFeatures.IBaseUrl>().Get()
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
    }
}
