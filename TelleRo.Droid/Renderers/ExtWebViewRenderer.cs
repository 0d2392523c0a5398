/*
 * Renders ExtWebView on Android so that the element grows to its page's height and links open
 * outside the app. OnElementChanged records the element and the native view, hides the vertical
 * scrollbar and, on first attachment, installs ExtendedWebViewClient, which reads the renderer's
 * _XwebView. After each page load the client polls the content height, writes it into
 * HeightRequest and updates the shared App load flags. Every navigation request goes to
 * HandleUrlLoading, which passes it to another app through a view intent.
 */
using System;
using Android.Content;
using Android.Webkit;
using TelleRo.Controls;
using TelleRo.Droid.Renderers;
using Xamarin.Forms;
using Android.Views;
using Android.Net;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(ExtWebView), typeof(ExtWebViewRenderer))]
namespace TelleRo.Droid.Renderers
{
    public class ExtWebViewRenderer : WebViewRenderer
    {
        private readonly Context _Context;
        /// <summary>
        /// This renderer's element, which its client resizes.
        /// </summary>
        private ExtWebView _XwebView;
        private WebView _WebView;

        public ExtWebViewRenderer(Context context) : base(context)
        {
            _Context = context;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            _XwebView = e.NewElement as ExtWebView;
            _WebView = Control;
            
            Control.VerticalScrollBarEnabled = false;

            if (e.OldElement == null)
            {
                // The client is installed only on first attachment, when no old element exists.
                _WebView.SetWebViewClient(new ExtendedWebViewClient(_Context, this));
            }
        }

        private class ExtendedWebViewClient : WebViewClient
        {
            private readonly Context _Context;
            private readonly ExtWebViewRenderer _Renderer;

            public ExtendedWebViewClient(Context context, ExtWebViewRenderer renderer)
            {
                _Context = context;
                _Renderer = renderer;
            }

            public override async void OnPageFinished(WebView view, string url)
            {
                if (_Renderer._XwebView != null)
                {
                    int countTries = 10;
                    // Checks up to 10 times, 100 ms apart, so about one second at most; if the
                    // height is still 0 after that, 0 is written to HeightRequest.
                    while(view.ContentHeight == 0 && countTries-- > 0)
                    {
                        await System.Threading.Tasks.Task.Delay(100);
                    };

                    _Renderer._XwebView.HeightRequest = view.ContentHeight;
                    // A one-shot handshake: a pending detail-article flag is consumed and turned
                    // into IsWebViewLoaded.
                    if (App.IsDetailArticleWebviewLoaded == true)
                    {
                        App.IsWebViewLoaded = true;
                        App.IsDetailArticleWebviewLoaded = false;
                    }
                }
                base.OnPageFinished(view, url);
            }

            public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
            {
                // Returning true stops the WebView from loading the URL itself; when no activity
                // can be started the result is false, and the page loads in place.
                return HandleUrlLoading.OpenWithBrowser(_Context, request.Url);
            }

            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                return HandleUrlLoading.OpenWithBrowser(_Context, Android.Net.Uri.Parse(url));
            }
        }
    }

    public static class HandleUrlLoading
    {
        public static bool OpenWithBrowser(Context context, Android.Net.Uri url)
        {
            try
            {
                using (var intent = new Intent(Intent.ActionView))
                {
                    intent.SetData(url);
                    context.StartActivity(intent);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
