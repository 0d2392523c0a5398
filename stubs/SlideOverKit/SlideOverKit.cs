// Stand-in for the SlideOverKit package, which can't be had here. A MenuContainerPage holds its slide
// menu (a SlideMenuView); ShowMenu opens it and HideMenu closes it, and the device shows an open
// menu (IsShown) over its page.
using Xamarin.Forms;

namespace SlideOverKit
{
    public enum MenuOrientation
    {
        RightToLeft,
    }

    public class SlideMenuView : ContentView
    {
        bool _IsShown;

        public bool IsFullScreen { get; set; }
        public MenuOrientation MenuOrientations { get; set; }
        public Color BackgroundViewColor { get; set; }

        /// <summary>
        /// True while the menu is open.
        /// </summary>
        public bool IsShown
        {
            get => _IsShown;
            internal set
            {
                if (_IsShown == value)
                    return;
                _IsShown = value;
                OnPropertyChanged();
            }
        }

        public void HideWithoutAnimations()
        {
            IsShown = false;
        }
    }

    public class MenuContainerPage : ContentPage
    {
        SlideMenuView _SlideMenu;

        public SlideMenuView SlideMenu
        {
            get => _SlideMenu;
            set
            {
                if (_SlideMenu != null)
                    _SlideMenu.Parent = null;
                _SlideMenu = value;
                if (value != null)
                    value.Parent = this;
            }
        }

        public void ShowMenu()
        {
            if (SlideMenu != null)
                SlideMenu.IsShown = true;
        }

        public void HideMenu()
        {
            if (SlideMenu != null)
                SlideMenu.IsShown = false;
        }
    }
}
