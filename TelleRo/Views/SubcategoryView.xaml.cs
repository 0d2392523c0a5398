/*
 * Shows a filtered list of posts for one category, with a tap that opens a modal subcategory
 * picker. The constructor adds a combined "ALL" entry to the given subcategories and loads its
 * posts at once. Each tap subscribes to the picker's selection event, and a non-null selection
 * unsubscribes, asks the view model for that subcategory's posts and records an analytics page
 * view.
 */
using System;
using System.Collections.Specialized;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using TelleRo.ViewModels;
using TelleRo.Models;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubcategoryView : ContentView
    {
        readonly string _Title;
        readonly SelectSubcategoryView _SelectSubcategoryView;
        readonly SubcategoryViewModel _SubcategoryViewModel;

        public SubcategoryView(string title, NameValueCollection subcategories)
        {
            InitializeComponent();

            // add all category ids to get all posts when run by default
            string allCategoryId = string.Join(",", subcategories.AllKeys);
            // AllKeys is read before this Add, so for keys "3" and "7" the new key is "3,7" and
            // does not contain itself; the caller's collection is changed too.
            subcategories.Add(allCategoryId, "ALL");

            _Title = title;
            _SubcategoryViewModel = new SubcategoryViewModel(this);
            // Must exist before the call below, since OnSubcategorySelected unsubscribes from it.
            _SelectSubcategoryView = new SelectSubcategoryView(subcategories);
            BindingContext = _SubcategoryViewModel;

            //Run all first
            OnSubcategorySelected(null, new Subcategory
            {
                Name = "ALL",
                CategoryId = allCategoryId
            });

            SubcategoryGesture.Tapped += SubcategoryHandler;
        }

        void SubcategoryHandler(object sender, EventArgs e)
        {
            App.FirebaseAnalytic.TrackEvent(EventName.TOPICS_FILTER, EventKey.none, string.Empty);

            Navigation.PushModalAsync(_SelectSubcategoryView);
            // Detached first, so a picker closed without a choice does not leave a second handler.
            _SelectSubcategoryView.SelectedSubcategory -= OnSubcategorySelected;
            _SelectSubcategoryView.SelectedSubcategory += OnSubcategorySelected;
        }

        void OnSubcategorySelected(object sender, Subcategory subcategory)
        {
            // A null selection is ignored and leaves the handler attached.
            if (subcategory != null)
            {
                _SelectSubcategoryView.SelectedSubcategory -= OnSubcategorySelected;
                _SubcategoryViewModel.GetPosts(subcategory);
                MainPage.IsTopic = true;

                App.FirebaseAnalytic.TrackPage($"ARCHIVE_PAGE - WRITINGS - {_Title} - {subcategory.Name}", null);
            }
        }
    }
}
