/*
 * Shows a view of latest posts backed by a LatestViewModel: the constructor binds it, then starts
 * both post loads with a count of 10 without awaiting them, so they run on after construction.
 * CancelLoading and ReloadFollowing let callers stop or redo the loads.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using TelleRo.ViewModels;
using TelleRo.Controls;
using TelleRo.Models;
using DLToolkit.Forms.Controls;
using System.Threading;

namespace TelleRo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LatestView : ContentView
    {
        readonly LatestViewModel _LatestViewModel;
        public LatestView()
        {
            InitializeComponent();
            // InitializeComponent must run first, or the XAML-defined followingList is not yet
            // created for the view model.
            _LatestViewModel = new LatestViewModel(followingList);
            BindingContext = _LatestViewModel;
            _LatestViewModel.IsBusy = true;
            _LatestViewModel.GetPosts(10);
            _LatestViewModel.GetFollowingPosts(10);
            // Clears the title on the static shared navigation bar.
            MainPage.NavBar.SetTitle("");
        }

        public void CancelLoading()
        {
            _LatestViewModel.CancellationToken.Cancel();
        }

        public async Task ReloadFollowing()
        {
            await _LatestViewModel.GetFollowingPosts(10);
        }
    }
}
