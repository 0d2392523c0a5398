/*
 * Drives a profile screen that shows the user's name and avatar and a tree of followable
 * categories. Follow and Unfollow edit _FollowedCategory, a comma-joined list of category ids, and
 * set the IsSelected flags of a category, its children and its root. GetUser loads the user and,
 * through ParseFollowing, syncs those flags and the list with App.Current.CategoryIdFollowed,
 * which also becomes the baseline in _PrevFollowedCategory. Save sends the list only when it
 * differs from that baseline, and EditProfile saves before opening ProfileDetailView.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Tables;
using TelleRo.Views;
using Xamarin.Forms;
using System.Windows.Input;
using Acr.UserDialogs;
using System.Collections.Generic;

namespace TelleRo.ViewModels
{
    public class ProfileViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the ids being followed as comma-joined text, for example "3,7,8".
        /// </summary>
        StringBuilder _FollowedCategory;
        /// <summary>
        /// Holds the ids as last loaded or saved; Save compares against it to decide whether a
        /// request is needed.
        /// </summary>
        List<int> _PrevFollowedCategory;
        INavigation _Navigation;
        private readonly UserService _UserService;
        ObservableRangeCollection<Models.Category> _Categories = new ObservableRangeCollection<Models.Category>();
        public ObservableRangeCollection<Models.Category> Categories
        {
            get => _Categories;
            set
            {
                SetProperty(ref _Categories, value);
            }
        }

        private string _Name;
        public string Name
        {
            get => _Name;
            set
            {
                SetProperty(ref _Name, value);
            }
        }

        /// <summary>
        /// A bundled image name shown until GetUser finds an avatar URL.
        /// </summary>
        private string _UserAvatar = "default_avatar_without_text.png";
        public string UserAvatar
        {
            get => _UserAvatar;
            set
            {
                SetProperty(ref _UserAvatar, value);
            }
        }

        public ProfileViewModel(INavigation navigation)
        {
            // Categories are filled first, so ParseFollowing has items to mark.
            CreateCategories();
            _Navigation = navigation;
            _UserService = new UserService();
            _PrevFollowedCategory = new List<int>();
            _FollowedCategory = new StringBuilder();            
        }

        /// <summary>
        /// Logs a view event on every call, then loads the local user with a service fallback;
        /// errors are swallowed.
        /// </summary>
        public async Task GetUser()
        {
            try
            {
                App.FirebaseAnalytic.TrackEvent(EventName.PROFILE, EventKey.USER_ACTION, "VIEW_PROFILE");
                var user = await _UserService.GetCurrentUserLocally();
                if (user == null)
                {
                    user = await _UserService.GetCurrentUser();
                }
                if (user != null)
                {
                    Name = user.Name;
                    ParseFollowing(user);
                    if (!string.IsNullOrWhiteSpace(user.Avatar)) {
                        UserAvatar = user.Avatar;
                    }
                }
            }
            catch
            {
            }
        }

        private void ParseFollowing(UserTable user)
        {
            // When nothing is followed, every flag is cleared and the id list is emptied.
            if (App.Current.CategoryIdFollowed.Any())
            {
                _FollowedCategory.Clear();
                _FollowedCategory.Append(ParseHelper.ParseFollowCategory(App.Current.CategoryIdFollowed));
                // Shares the same list object as App.Current rather than a copy.
                _PrevFollowedCategory = App.Current.CategoryIdFollowed;

                foreach (var item in Categories)
                {
                    if (item.Categories != null)
                    {
                        for (int i = 0; i < item.Categories.Count; i++)
                        {
                            var child = item.Categories[i];
                            // A child whose id is not an integer keeps its previous flag.
                            if (int.TryParse(child.CategoryId, out int id))
                            {
                                child.IsSelected = App.Current.CategoryIdFollowed.Contains(id);
                            }
                        }
                        // A parent counts as selected only if every child is; two of three
                        // children followed leaves it unselected.
                        item.IsSelected = !(item.Categories.Any(x => !x.IsSelected));
                    }
                    else
                    {
                        if (int.TryParse(item.CategoryId, out int id))
                        {
                            item.IsSelected = App.Current.CategoryIdFollowed.Contains(id);
                        }
                    }
                }
            }
            else
            {
                _FollowedCategory.Clear();
                foreach (var item in Categories)
                {
                    item.IsSelected = false;
                    if (item.Categories != null && item.Categories.Any())
                    {
                        foreach (var child in item.Categories)
                        {
                            child.IsSelected = false;
                        }
                    }
                }
            }
        }

        private void CreateCategories()
        {
            Categories.AddRange(Constants.Categories);
        }

        ICommand _Follow;
        public ICommand Follow =>
            _Follow ?? (_Follow = new Command<object>((obj) =>
            {
                // Arguments that are not a Category are ignored.
                if (obj is Category category)
                {
                    category.IsSelected = true;
                    var prevCategory = ParseHelper.ParseFollowCategory(_FollowedCategory.ToString());
                    var categoryIds = category.Categories == null ? 
                        ParseHelper.ParseFollowCategory(category.CategoryId) :
                        category.Categories.Select(x => int.Parse(x.CategoryId)).ToList();
                    // A comma is added only after the first entry, so following 3 and then 7 gives
                    // "3,7". A parent appends all its child ids in one step.
                    var format = _FollowedCategory.Length == 0 ? "{0}" : ",{0}";
                    if (category.Categories != null)
                    {
                        _FollowedCategory.AppendFormat(format, string.Join(",", category.Categories.Select(x => x.CategoryId)));
                        category.Categories.ForEach(x => x.IsSelected = true);
                    }
                    else
                    {
                        _FollowedCategory.AppendFormat(format, category.CategoryId);
                    }
                    // The root is marked selected when it has no children or when all of its
                    // children are now selected.
                    var root = category.GetRootItem();
                    if (root != null)
                    {
                        root.IsSelected = root.Categories == null || IsAllChildSelected(root);
                    }
                }
            })); 

        ICommand _Unfollow;
        public ICommand Unfollow =>
            _Unfollow ?? (_Unfollow = new Command<object>((obj) =>
            {
                // Arguments that are not a Category are ignored.
                if (obj is Category category)
                {
                    category.IsSelected = false;
                    var prevCategory = ParseHelper.ParseFollowCategory(_FollowedCategory.ToString());
                    var categoryIds = category.Categories != null ? category.Categories.Select(x => int.Parse(x.CategoryId)).ToList() :
                        ParseHelper.ParseFollowCategory(category.CategoryId);
                    // Rebuilds the list as the previous ids minus this category's ids; removing 7
                    // from 3, 7 and 8 leaves 3 and 8.
                    _FollowedCategory.Clear();
                    _FollowedCategory.Append(ParseHelper.ParseFollowCategory(prevCategory.Except(categoryIds).ToList()));
                    if (category.Categories != null)
                    {
                        category.Categories.ForEach(x => x.IsSelected = false);
                    }
                    var root = category.GetRootItem();
                    // A root with children is deselected as soon as any child is unselected.
                    if (root != null && root.Categories != null && !IsAllChildSelected(root))
                    {
                        root.IsSelected = false;
                    }
                }
            }));

        ICommand _EditProfile;
        public ICommand EditProfile =>
            _EditProfile ?? (_EditProfile = new Command(async () =>
            {
                // Pending follow changes are saved first; the detail view opens whether or not the
                // save succeeded.
                await Save();
                App.FirebaseAnalytic.TrackEvent(EventName.PROFILE, EventKey.USER_ACTION, "EDIT_PROFILE");
                App.HomePage.SideMenu.ChangeLayout(new ProfileDetailView(), "", false);
            }));



        /// <summary>
        /// Returns true when nothing changed or the update succeeded, and false after an error.
        /// </summary>
        public async Task<bool> Save()
        {
            try
            {
                var followingCategory = ParseHelper.ParseFollowCategory(_FollowedCategory.ToString());
                // Compares both directions of set difference, so any added or removed id triggers
                // a request, while a change in order alone does not.
                if (_PrevFollowedCategory.Except(followingCategory).Union(
                    followingCategory.Except(_PrevFollowedCategory)).Count() > 0)
                {
                    _FollowedCategory.Clear();
                    // Sends only ids that are keys of Constants.CategoriesCanFollow.
                    _FollowedCategory.Append(string.Join(",", followingCategory.Intersect(Constants.CategoriesCanFollow.Select(x => x.Key))));
                    UserDialogs.Instance.ShowLoading("Please Wait...");
                    var updateCategory = await _UserService.FollowCategory(_FollowedCategory.ToString());
                    // The server's reply becomes the app-wide followed list.
                    App.Current.CategoryIdFollowed = ParseHelper.ParseFollowCategory(updateCategory.FollowCategory);                
                    // The saved list is the baseline for the next change made on this screen.
                    _PrevFollowedCategory = App.Current.CategoryIdFollowed;
                    UserDialogs.Instance.HideLoading();
                    // Marks the followed categories as changed on App.Current.
                    App.Current.IsFollowingChanged = true;
                    App.FirebaseAnalytic.TrackEvent(EventName.PROFILE, EventKey.USER_RESULT, "UPDATE_FOLLOWING_CATEGORIES_SUCCESS");
                }
                return true;
            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();
                var user = await _UserService.GetCurrentUserLocally();
                // ParseFollowing reads App.Current.CategoryIdFollowed, not the user passed in, so
                // the flags revert to the last saved list.
                ParseFollowing(user);
                await UserDialogs.Instance.AlertAsync("Save failed. There was some error in the connection", "Error", "OK");
                return false;
            }
        }

        /// <summary>
        /// True when no child is unselected, including when the list is empty; the caller must make
        /// sure Categories is not null.
        /// </summary>
        private bool IsAllChildSelected(Category category)
        {
            return !category.Categories.Any(x => !x.IsSelected);
        }
    }
}
