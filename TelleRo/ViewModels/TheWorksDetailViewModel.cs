/*
 * Drives a swipeable view of one post's images. When the user moves past the last image, it loads
 * more works by the same author and opens an author page with them. The constructor parses the
 * post's AppContent JSON into image items, wraps each one in a small HTML page for a web view, and
 * appends one blank item as an end marker. Landing CurrentPosition on that blank item, by swipe or
 * through OnNext, steps back one place and starts GetWorksByAuthor. That method fills NewsByAuthor
 * from a first call, then from GetRemoteWorksByAuthor, before navigation. The setter and the
 * commands share IsBusy, so a second load is not started while one is running.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using System.Linq;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Tables;
using Xamarin.Forms;
using TelleRo.Views;
using System.Threading.Tasks;
using System.Text;
using System.Windows.Input;
using TelleRo.NativeFeatures;

namespace TelleRo.ViewModels
{
    public class TheWorksDetailViewModel: BaseViewModel
    {
        private Xamarin.Forms.Page _Page;
        private int _AuthorId;
        private readonly PostService _PostService = new PostService();
        private int _CurrentPage = 1;
        private NewsTable _News;
        private bool _IsVisible;
        private string _Image;
        private int _TotalRecords;
        private ObservableRangeCollection<NewsTable> _NewsByAuthor;
        private List<TheWorksImages> _Items = new List<TheWorksImages>();
        private bool _IsPrevVisible;
        private int _CurrentPosition;
        private double _ImageHeight;
        private ICommand _OnNext;
        private ICommand _OnPrev;

        public TheWorksDetailViewModel(Xamarin.Forms.Page page, NewsTable news)
        {
            IsBusy = true;
            IsVisible = false;
            // Dividing by 1080 and multiplying by 1080 gives a height equal to the screen width, a
            // square area; a width of 360 gives 360.
            ImageHeight = App.ScreenWidth / 1080d * 1080d;
            _Page = page;
            _News = news;
            _AuthorId = news.AuthorId;
            // The JSON is parsed outside the try below, so only failures while building the items
            // are caught there.
            var appContent = Newtonsoft.Json.JsonConvert.DeserializeObject<TheWorksAppContent>(news.AppContent);
            if (appContent.Images != null)
            {

                try
                {
                    Items = appContent.Images;
                    CurrentPosition = 0;
                    //Rendering html for images
                    foreach (var item in Items)
                    {
                        StringBuilder html = new StringBuilder();
                        html.Append($"<!DOCTYPE html>");
                        html.Append($"<html lang=\"en\">");
                        html.Append($"<head>");
                        html.Append($"    <meta charset=\"UTF-8\">");
                        html.Append($"    <meta name=\"viewport\"");
                        html.Append($"        content=\"width=device-width, initial-scale=1.0\">");
                        html.Append($"    <meta http-equiv=\"X-UA-Compatible\"");
                        html.Append($"        content=\"ie=edge\">");
                        html.Append($"    <title>Document</title>");
                        html.Append($"</head>");
                        html.Append($"<body style=\"margin: 0px;\">");
                        html.Append($"    <div style=\"width: 100%;margin: 0px;\"> <img");
                        // The URL and the caption are HTML-encoded before they are embedded, so
                        // quotes or angle brackets in them cannot break the markup.
                        html.Append($"            src=\"" + System.Net.WebUtility.HtmlEncode(item?.Image) + "\"");
                        html.Append($"            style=\"width: inherit;\"> </div>");
                        html.Append($"    <div style=\"margin: 15px;\">");
                        html.Append(System.Net.WebUtility.HtmlEncode(item?.Caption ?? ""));
                        html.Append($"       </div>");
                        html.Append($"</body>");
                        html.Append($"</html>");
                        // BaseUrl comes from the platform's IBaseUrl service, so relative paths in
                        // the generated page resolve against it.
                        item.WebViewSource = new HtmlWebViewSource() {Html = html.ToString(), BaseUrl = DependencyService.Get<IBaseUrl>().Get()};
                    }
                    // The trailing blank item marks the end. CurrentPosition reaching index Count
                    // - 1 is what triggers loading the author's works.
                    Items.Add(new TheWorksImages()
                    {
                        Caption = "",
                        Image = "",
                    });
                }
                catch (Exception)
                {
                   // A constructor cannot await, so the alert's task is discarded.
                   _ = _Page.DisplayAlert("Error", "Load failed", "Ok");
                }

            }
            IsVisible = true;
            IsBusy = false;
        }
        /// <summary>
        /// Loads the first page of the author's works, excluding this post's NewsId. The first
        /// call's results are appended to NewsByAuthor at once. GetRemoteWorksByAuthor is then
        /// always called with isFirstLoad true, so any remote results replace that list. If both
        /// calls return nothing, NewsByAuthor stays as it was, which is null on a first load.
        /// </summary>
        public async Task GetWorksByAuthor(int perPage)
    {
        try
        {
            // _CurrentPage is never changed in this class, so every call asks for page 1.
            var results = await _PostService.GetAllPostsByAuthor(_AuthorId, Constants.TheWorksCategories, _News.NewsId, _CurrentPage, perPage);
            if (results.Item1 != null && results.Item1.Any())
            {
                if (NewsByAuthor == null)
                {
                    // TotalRecords is taken from this call only when the list is first created;
                    // later remote results overwrite it.
                    TotalRecords = results.Item2;
                    NewsByAuthor = new ObservableRangeCollection<NewsTable>();
                }

                List<NewsTable> displayItems = new List<NewsTable>();
                results.Item1.ForEach(displayItems.Add);
                NewsByAuthor.AddRange(displayItems, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
                await GetRemoteWorksByAuthor(perPage, true);
                IsBusy = false;

            }
            else
            {
                await GetRemoteWorksByAuthor(perPage, true);
                IsBusy = false;
            }
        }
        catch (Exception)
        {
            IsBusy = false;
            // Errors are shown on App.HomePage rather than on _Page.
            await App.HomePage.DisplayAlert("Error", "Load failed", "OK");
        }
    }
        /// <summary>
        /// IsBusy is not touched here; both callers clear it after this returns.
        /// </summary>
        private async Task GetRemoteWorksByAuthor(int perPage, bool isFirstLoad = false)
        {
            try
            {
                var results = await _PostService.GetRemoteAllPostsByAuthor(_AuthorId, Constants.TheWorksCategories, _News.NewsId, _CurrentPage, perPage);
                if (results.Item1 != null && results.Item1.Any())
                {
                    TotalRecords = results.Item2;
                    if (isFirstLoad)
                    {
                        // A fresh collection drops the items added by the first call. Because it
                        // is assigned through SetProperty, bindings pick up the new instance.
                        NewsByAuthor = new ObservableRangeCollection<NewsTable>();
                    }

                    foreach (var post in results.Item1)
                    {
                        // Skips posts whose NewsId is already listed, which here removes
                        // duplicates within the remote batch itself.
                        if (NewsByAuthor.FirstOrDefault(x => x.NewsId == post.NewsId) == null)
                        {
                            NewsByAuthor.Add(post);
                        }

                    }

                }

            }
            catch (Exception )
            {
               await App.HomePage.DisplayAlert("Error", "Load failed", "OK");
            }
        }
    public bool IsVisible
        {
            get => _IsVisible;
            set => SetProperty(ref _IsVisible, value);
        }

        public string Image
        {
            get => _Image;
            set => SetProperty(ref _Image, value);
        }


        public int TotalRecords
        {
            get => _TotalRecords;
            set => SetProperty(ref _TotalRecords, value);
        }

        public List<TheWorksImages> Items
        {
            get => _Items;
            set => SetProperty(ref _Items, value);
        }

        public ObservableRangeCollection<NewsTable> NewsByAuthor
        {
            get => _NewsByAuthor;
            set => SetProperty(ref _NewsByAuthor, value);
        }

        public bool IsPrevVisible
        {
            get => _IsPrevVisible;
            set => SetProperty(ref _IsPrevVisible, value);
        }

        public int CurrentPosition
        {
            get => _CurrentPosition;
            set
            {
                SetProperty(ref _CurrentPosition, value);
                // The Prev control is hidden only at the first item.
                if (_CurrentPosition == 0)
                {
                    IsPrevVisible = false;
                }
                else
                {
                    IsPrevVisible = true;
                }
                try
                {
                    // Analytic
                    if (value < _Items.Count - 1)
                    {
                        App.FirebaseAnalytic.TrackEvent(EventName.THE_WORKS, EventKey.BROWSE_NEXT, _News.Link.ToAnalyticLink());
                    }
                    else if (value > 0)
                    {
                        // A load already in progress blocks a second load and a second navigation;
                        // the position still moves back off the blank item.
                        if (IsBusy)
                        {
                            CurrentPosition--;
                            return;
                        }
                        CurrentPosition--;
                        UserDialogs.Instance.ShowLoading("Please Wait...");
                        IsBusy = true;
                        // Loading runs on the main thread after this setter returns, as its error
                        // alerts do; the dialog, analytics and navigation follow it there.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await GetWorksByAuthor(2);
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                IsBusy = false;
                                UserDialogs.Instance.HideLoading();
                                App.FirebaseAnalytic.TrackEvent(EventName.THE_WORKS, EventKey.REACH_END_OF_POST, _News.Link.ToAnalyticLink());
                                await _Page.Navigation.PushAsync(new TheWorksAuthorPage(NewsByAuthor, _News, _AuthorId));
                            });
                        });
                    }
                }catch(Exception)
                {

                }
                
            }
        }

        public double ImageHeight
        {
            get => _ImageHeight;
            set => SetProperty(ref _ImageHeight, value);
        }

        public ICommand OnNext =>
            _OnNext ??= new Command(async (obj) =>
            {
                // The setter runs here first. On the blank item it already steps back and starts
                // the load, so the position is then normally below Count - 1.
                CurrentPosition++;
                if (CurrentPosition < Items.Count - 1)
                {
                    try
                    {
                        // While the author's works load, their loading dialog stays.
                        if (!IsBusy)
                            UserDialogs.Instance.HideLoading();
                    }
                    catch (Exception)
                    {
                    }
                   
                }
                else
                {
                    // Reached only when the position, even after the setter's correction, is not
                    // below the last index. Here the load and the navigation are awaited inline
                    // instead of going through the setter.
                    CurrentPosition--;
                    UserDialogs.Instance.ShowLoading("Please Wait...");
                    IsBusy = true;
                    await GetWorksByAuthor(2);
                    await _Page.Navigation.PushAsync(new TheWorksAuthorPage(NewsByAuthor,_News, _AuthorId));
                    IsBusy = false;
                    UserDialogs.Instance.HideLoading();

                }
            });

        public ICommand OnPrev =>
            _OnPrev ??= new Command((obj) =>
            {
              // The guard keeps this command from moving the position below 0.
              if (CurrentPosition > 0)
              {
                  try
                  {
                      CurrentPosition--;
                  }
                  catch (Exception)
                  {
                  }
              }
              
            });

    }
}
