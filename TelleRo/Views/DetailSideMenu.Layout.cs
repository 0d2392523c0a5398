/*
 * Builds the side menu's whole view tree in code: a search bar, a profile block with avatar and
 * greeting, a menu of plain entries and four collapsible sections, and three buttons, all wrapped
 * in a ScrollView. Bindings to SearchWord, Avatar, Username, LoginButtonContent and LoginCommand
 * resolve against whatever BindingContext the view receives. The "HelloConverter" resource must
 * already be in Application.Current.Resources before the constructor runs.
 */
using TelleRo.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using SlideOverKit;

using FFImageLoading.Forms;

namespace TelleRo.Views
{
    public partial class DetailSideMenu : SlideMenuView
    {
        /// <summary>
        /// Controls are kept in fields, so the rest of the partial class can reach the headers,
        /// arrows and sub-menus after construction.
        /// </summary>
        private ScrollView SideMenuScrollView;
        private Entry SearchEntry;
        private Image searchButton;
        private StackLayout openProfile;
        private CachedImage UserAvatar;
        private ExtLabel latestMenu;
        private ExtLabel devotionals;
        private StackLayout expandTrending;
        private ExtLabel trendingLabel;
        private Image trendingArrow;
        private StackLayout trendingMenu;
        private ExtLabel openInTheNews;
        private ExtLabel openEntertainment;
        private StackLayout expandTopics;
        private ExtLabel topicsLabel;
        private Image topicsArrow;
        private StackLayout topicsMenu;
        private ExtLabel openFaith;
        private ExtLabel openRelationships;
        private ExtLabel openEverydayLiving;
        private ExtLabel openWorld;
        private StackLayout expandFeatures;
        private ExtLabel featuresLabel;
        private Image featuresArrow;
        private StackLayout featuresMenu;
        private ExtLabel openFaithdrivenStory;
        private ExtLabel openEditorsPick;
        private ExtLabel openOpinions;
        private ExtLabel openAskDortanex;
        private StackLayout expandArt;
        private ExtLabel artLabel;
        private Image artArrow;
        private StackLayout artMenu;
        private ExtLabel openProjects;
        private ExtLabel openLockscreens;
        private ExtLabel openShareableImages;
        private ExtLabel openAbout;
        private WhiteButton openContribute;
        private OrangeButton openDonate;

        public DetailSideMenu()
        {
            // This hand-written InitializeComponent builds the layout in code rather than loading
            // XAML.
            InitializeComponent();
        }

        /// <summary>
        /// Section headers, arrows and sub-menus are built by the static helpers below, so every
        /// section shares one style. Each sub-menu is placed directly after its header in the menu
        /// stack.
        /// </summary>
        private void InitializeComponent()
        {
            SearchEntry = new Entry
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "SEARCH",
                Keyboard = Keyboard.Text,
                PlaceholderColor = Color.White,
                TextColor = Color.White,
                FontSize = 14
            };
            SearchEntry.SetBinding(Entry.TextProperty, "SearchWord", BindingMode.TwoWay);

            searchButton = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                Source = "search_icon.png"
            };

            var searchBar = new StackLayout
            {
                BackgroundColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Opacity = 0.8,
                Padding = new Thickness(15),
                Children = { SearchEntry, searchButton }
            };

            UserAvatar = new CachedImage
            {
                ErrorPlaceholder = "default_avatar_without_text.png",
                LoadingPlaceholder = "default_avatar_without_text.png",
                Margin = new Thickness(0, 30, 0, 20),
                DownsampleToViewSize = true,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 100,
                WidthRequest = 100
            };
            UserAvatar.SetBinding(CachedImage.SourceProperty, "Avatar");

            var userNameLabel = new ExtLabel
            {
                Margin = new Thickness(20, 0, 20, 30),
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 16,
                TextColor = Color.White
            };
            userNameLabel.SetBinding(Label.TextProperty, new Binding("Username", converter: (IValueConverter)Application.Current.Resources["HelloConverter"]));

            openProfile = new StackLayout
            {
                Children = { UserAvatar, userNameLabel }
            };

            latestMenu = new ExtLabel
            {
                Margin = new Thickness(20, 15, 0, 20),
                Text = "LATEST",
                TextColor = Color.White,
                FontSize = 16
            };

            devotionals = new ExtLabel
            {
                Margin = new Thickness(20),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "DEVOTIONALS",
                TextColor = Color.White,
                FontSize = 16
            };

            trendingLabel = CreateHeaderLabel("TRENDING");
            trendingArrow = CreateArrow();
            expandTrending = CreateHeader(trendingLabel, trendingArrow);
            openInTheNews = CreateSubMenuLabel("In The News");
            openEntertainment = CreateSubMenuLabel("Entertainment");
            trendingMenu = CreateSubMenu(openInTheNews, openEntertainment);

            topicsLabel = CreateHeaderLabel("TOPICS");
            topicsArrow = CreateArrow();
            expandTopics = CreateHeader(topicsLabel, topicsArrow);
            openFaith = CreateSubMenuLabel("Faith");
            openRelationships = CreateSubMenuLabel("Relationships");
            openEverydayLiving = CreateSubMenuLabel("Everyday Living");
            openWorld = CreateSubMenuLabel("World");
            topicsMenu = CreateSubMenu(openFaith, openRelationships, openEverydayLiving, openWorld);

            featuresLabel = CreateHeaderLabel("FEATURES");
            featuresArrow = CreateArrow();
            expandFeatures = CreateHeader(featuresLabel, featuresArrow);
            openFaithdrivenStory = CreateSubMenuLabel("Faith-driven Stories");
            openEditorsPick = CreateSubMenuLabel("Editor's Picks");
            openOpinions = CreateSubMenuLabel("Opinions");
            openAskDortanex = CreateSubMenuLabel("Ask DORTANEX");
            featuresMenu = CreateSubMenu(openFaithdrivenStory, openEditorsPick, openOpinions, openAskDortanex);

            artLabel = CreateHeaderLabel("ART");
            artArrow = CreateArrow();
            expandArt = CreateHeader(artLabel, artArrow);
            openProjects = CreateSubMenuLabel("Art Projects");
            openLockscreens = CreateSubMenuLabel("Lockscreens");
            openShareableImages = CreateSubMenuLabel("Shareable Images");
            artMenu = CreateSubMenu(openProjects, openLockscreens, openShareableImages);

            openAbout = new ExtLabel
            {
                FontSize = 16,
                Margin = new Thickness(20, 20, 0, 20),
                Text = "ABOUT",
                TextColor = Color.White
            };

            openContribute = new WhiteButton
            {
                Margin = new Thickness(-3, 0, -3, 20),
                Text = "CONTRIBUTE",
                FontSize = 14
            };

            openDonate = new OrangeButton
            {
                Margin = new Thickness(-3, 0, -3, 20),
                Text = "DONATE",
                FontSize = 14
            };

            var loginButton = new OrangeButton
            {
                Margin = new Thickness(-3, 0, -3, 20),
                FontSize = 14
            };
            loginButton.SetBinding(Button.TextProperty, "LoginButtonContent");
            loginButton.SetBinding(Button.CommandProperty, "LoginCommand");

            var menu = new StackLayout
            {
                Spacing = 0,
                Children =
                {
                    latestMenu,
                    CreateSeparator(Color.Black),
                    devotionals,
                    CreateSeparator(Color.Black),
                    expandTrending,
                    trendingMenu,
                    CreateSeparator(Color.Black),
                    expandTopics,
                    topicsMenu,
                    CreateSeparator(Color.Black),
                    expandFeatures,
                    featuresMenu,
                    CreateSeparator(Color.Black),
                    expandArt,
                    artMenu,
                    CreateSeparator(Color.Black),
                    openAbout,
                    CreateSeparator(Color.FromHex("#F05A22")),
                    openContribute,
                    openDonate,
                    loginButton
                }
            };

            var root = new StackLayout
            {
                BackgroundColor = Color.FromHex("#232323"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { searchBar, openProfile, menu }
            };

            SideMenuScrollView = new ScrollView
            {
                Content = root
            };

            Content = SideMenuScrollView;
        }

        /// <summary>
        /// Returns a 1-unit-high coloured line. The menu uses black between sections and orange
        /// (#F05A22) above the buttons.
        /// </summary>
        private static BoxView CreateSeparator(Color color)
        {
            return new BoxView
            {
                BackgroundColor = color,
                HeightRequest = 1,
                Opacity = 0.95
            };
        }

        private static ExtLabel CreateHeaderLabel(string text)
        {
            return new ExtLabel
            {
                HorizontalOptions = LayoutOptions.Start,
                Text = text,
                TextColor = Color.White,
                FontSize = 16
            };
        }

        /// <summary>
        /// EndAndExpand pushes the arrow to the right edge of its horizontal header row.
        /// </summary>
        private static Image CreateArrow()
        {
            return new Image
            {
                Margin = new Thickness(0, 0, 15, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Source = "arrow_down_expand"
            };
        }

        /// <summary>
        /// Lays the label and arrow out in a row with a 20-unit left inset, matching the other
        /// top-level entries.
        /// </summary>
        private static StackLayout CreateHeader(ExtLabel label, Image arrow)
        {
            return new StackLayout
            {
                Margin = new Thickness(20, 20, 0, 20),
                Orientation = StackOrientation.Horizontal,
                Children = { label, arrow }
            };
        }

        private static ExtLabel CreateSubMenuLabel(string text)
        {
            return new ExtLabel
            {
                Margin = new Thickness(0, 20, 0, 20),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = text,
                TextColor = Color.White,
                FontSize = 16,
                Opacity = 0.8
            };
        }

        /// <summary>
        /// Items are added in the order given, so CreateSubMenu(a, b) lists a above b. With no
        /// items it returns an empty stack. The result starts hidden (IsVisible = false), and the
        /// left margin of 20 indents it under its header.
        /// </summary>
        private static StackLayout CreateSubMenu(params View[] items)
        {
            var subMenu = new StackLayout
            {
                IsVisible = false,
                Margin = new Thickness(20, 0, 0, 20),
                Spacing = 0
            };
            foreach (var item in items)
            {
                subMenu.Children.Add(item);
            }
            return subMenu;
        }
    }
}
