/*
 * Builds its own view model from the given id, binds to it, requests ten posts when constructed,
 * and lets callers copy the first post's title into the header label.
 */
namespace TelleRo.Views
{
    using TelleRo.ViewModels;
    using TelleRo.Models;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewsView : ContentView
    {
        #region Fields

        private readonly NewsViewModel _NewsViewModel;

        #endregion

        #region Constructors

        public NewsView(string id)
        {
            InitializeComponent();
            _NewsViewModel = new NewsViewModel(this.Navigation, id);
            BindingContext = _NewsViewModel;

            this._NewsViewModel.GetPosts(10);
        }

        #endregion

        public void InvalidateHeader()
        {
            // Without a first post, the header keeps its current text.
            if (this._NewsViewModel.FirstPost != null)
            {
                // Clearing first makes the next assignment a real change even when the title
                // equals the current text.
                HeaderNews.TitleLabel.Text = "";
                HeaderNews.TitleLabel.Text = this._NewsViewModel.FirstPost.Title;
            }
        }
    }
}
