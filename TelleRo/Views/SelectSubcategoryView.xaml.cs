/*
 * Lets the user pick a subcategory from the given name-value collection through a bound view
 * model. While shown, the view model's "SubcategorySelected" message is relayed as
 * SelectedSubcategory and the page pops; tapping Close pops it without raising the event.
 */
using Newtonsoft.Json;
using TelleRo.ViewModels;
using System;
using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TelleRo.Views
{
    public partial class SelectSubcategoryView : ContentPage
    {
        public event EventHandler<Models.Subcategory> SelectedSubcategory;
        SelectSubcategoryViewModel _SelectSubcategoryViewModel;
        public SelectSubcategoryView(NameValueCollection categories)
        {
            InitializeComponent();
            _SelectSubcategoryViewModel = new SelectSubcategoryViewModel(categories);
            this.BindingContext = _SelectSubcategoryViewModel;
        }

        protected override void OnAppearing()
        {
            // Paired with the removal in OnDisappearing so repeated appearances don't stack
            // handlers.
            Close.Tapped += CloseSelectSubcategory;
            // With no source filter, messages from any SelectSubcategoryViewModel instance reach
            // this page.
            MessagingCenter.Subscribe<SelectSubcategoryViewModel, Models.Subcategory>(this, "SubcategorySelected", (vm, subcategory) =>
            {
                SelectedSubcategory?.Invoke(this, subcategory);
                // Without an open modal, the event still fires but nothing is popped.
                if (Navigation.ModalStack.Count > 0)
                {
                    Navigation.PopModalAsync();
                }
            });
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            Close.Tapped -= CloseSelectSubcategory;
            MessagingCenter.Unsubscribe<SelectSubcategoryViewModel, Models.Subcategory>(this, "SubcategorySelected");
            base.OnDisappearing();
        }

        void CloseSelectSubcategory(object sender, EventArgs e)
        {
            Navigation.PopModalAsync();
        }
    }
}
