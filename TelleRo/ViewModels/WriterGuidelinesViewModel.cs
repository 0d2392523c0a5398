/*
 * Fetches the writer-guidelines page and exposes its image URL and an HTML web-view source built
 * from its app content. It also holds bindable Name, Email, Country and Message values. The
 * constructor starts the fetch without awaiting it, so the view is busy and hidden until GetText
 * finishes.
 */
using TelleRo.NativeFeatures;
using TelleRo.Services;
using TelleRo.Models;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class WriterGuidelinesViewModel : BaseViewModel
    {
        private bool _IsVisible;
        private string _ImageUrl;
        private HtmlWebViewSource _WebViewSource;
        private string _Name;
        private string _Email;
        private string _Country;
        private string _Message;
        private PageService _PageService = new PageService();

        public WriterGuidelinesViewModel()
        {
            IsBusy = true;
            IsVisible = false;
            _ = GetText();
        }

        public bool IsVisible
        {
            get => _IsVisible;
            set => SetProperty(ref _IsVisible, value);
        }

        public string ImageUrl
        {
            get => _ImageUrl;
            set => SetProperty(ref _ImageUrl, value);
        }

        public HtmlWebViewSource WebViewSource
        {
            get => _WebViewSource;
            set => SetProperty(ref _WebViewSource, value);
        }

        public string Name
        {
            get => _Name;
            set => SetProperty(ref _Name, value);
        }

        public string Email
        {
            get => _Email;
            set => SetProperty(ref _Email, value);
        }

        public string Country
        {
            get => _Country;
            set => SetProperty(ref _Country, value);
        }

        public string Message
        {
            get => _Message;
            set => SetProperty(ref _Message, value);
        }

        public async Task GetText()
        {
            try
            {
                StaticPage pageApp = await _PageService.GetWriterGuidelinesContent();
                if (pageApp != null)
                {
                    ImageUrl = pageApp.Page.ThumbnailImages.Full.Url;
                    // Only the first app-content entry is shown.
                    var htmlContent = pageApp.Page.CustomFields.AppContent[0];
                    // The prepended head links default.css and static.css, which are resolved
                    // against the BaseUrl set below.
                    htmlContent = htmlContent.Insert(0, "<head> <link rel=\"stylesheet\" href=\"default.css\">\n" +
                                          "                                                            <link rel=\"stylesheet\" href=\"static.css\"></head>");
                    WebViewSource = new HtmlWebViewSource(){Html = htmlContent, BaseUrl = DependencyService.Get<IBaseUrl>().Get()};
                }
                // A null page still ends busy and becomes visible, with no image or content set.
                IsBusy = false;
                IsVisible = true;
            }
            catch (Exception)
            {
               // On failure IsVisible stays false, so the content area remains hidden.
               IsBusy = false;
            }
        }
    }
}
