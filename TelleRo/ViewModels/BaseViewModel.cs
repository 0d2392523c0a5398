/*
 * Shared bindable state for view models, where each setter raises change notification through
 * SetProperty. IsBusy and IsNotBusy are kept as opposites, and setting either one updates the
 * other. CanLoadMore starts true, and the other strings start empty.
 */
using TelleRo.Helpers;

namespace TelleRo.ViewModels
{
    public class BaseViewModel : ObservableObject
    {
        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        string subtitle = string.Empty;
        public string Subtitle
        {
            get { return subtitle; }
            set { SetProperty(ref subtitle, value); }
        }

        string icon = string.Empty;
        public string Icon
        {
            get { return icon; }
            set { SetProperty(ref icon, value); }
        }

        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                // Setting IsBusy to true sets IsNotBusy to false. That setter tries to set IsBusy
                // true again, and the loop stops once SetProperty reports no change.
                if (SetProperty(ref isBusy, value))
                    IsNotBusy = !isBusy;
            }
        }

        bool isNotBusy = true;
        public bool IsNotBusy
        {
            get { return isNotBusy; }
            set
            {
                // Mirrors IsBusy, so views can bind to whichever flag fits without needing a
                // converter.
                if (SetProperty(ref isNotBusy, value))
                    IsBusy = !isNotBusy;
            }
        }

        /// <summary>
        /// Starts true, so a page counts as able to load more until a view model sets it false.
        /// </summary>
        bool canLoadMore = true;
        public bool CanLoadMore
        {
            get { return canLoadMore; }
            set { SetProperty(ref canLoadMore, value); }
        }

        string header = string.Empty;
        public string Header
        {
            get { return header; }
            set { SetProperty(ref header, value); }
        }

        string footer = string.Empty;
        public string Footer
        {
            get { return footer; }
            set { SetProperty(ref footer, value); }
        }
    }
}
