/*
 * A header bar whose hamburger and back icons report taps through two assignable callbacks. On iOS
 * it pushes itself down with a top margin. It shows either a text title or an image.
 */
using System;
using System.Linq;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace TelleRo.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationControl : ContentView
    {
        /// <summary>
        /// Both callbacks are called directly from the tap handlers, so each must be set before its
        /// icon can be tapped.
        /// </summary>
        public Action ShowMenu;
        public Action BackPressed;

        public NavigationControl()
        {
            InitializeComponent();

            // The iPhone X check must come before the general iOS branch, or those models would
            // get only the 20-unit margin. Android keeps the layout's own margin.
            if (Device.RuntimePlatform == Device.iOS && App.iOSDeviceModel.Contains("iPhone X"))
            {
                NavigationControlLayout.Margin = new Thickness(0, 40, 0, 0);
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                NavigationControlLayout.Margin = new Thickness(0, 20, 0, 0);
            }

            var menuTap = new TapGestureRecognizer();
            menuTap.Tapped += (s, e) =>
            {
                ShowMenu();
            };
            hamburgerIcon.GestureRecognizers.Add(menuTap);

            var backTap = new TapGestureRecognizer();
            backTap.Tapped += (s, e) =>
            {
                BackPressed();
            };
            backIcon.GestureRecognizers.Add(backTap);
        }

        public void HideBackButton()
        {
            backIcon.IsVisible = false;
        }

        public void ShowBackButton()
        {
            backIcon.IsVisible = true;
        }

        public void SetTitle(string text)
        {
            // A null, empty or whitespace-only title hides the text and shows TitleImage instead,
            // leaving the old text in place.
            if (string.IsNullOrWhiteSpace(text))
            {
                pageTitle.IsVisible = false;
                TitleImage.IsVisible = true;
            }
            else
            {
                pageTitle.IsVisible = true;
                TitleImage.IsVisible = false;
                pageTitle.Text = text;
            }
        }

    }
}
