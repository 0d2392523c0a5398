/*
 * Lets a user choose categories to follow from the shared Constants.Categories tree. Each choice
 * is tracked both as an IsSelected flag and as a comma-separated id string in _FollowedCategory.
 * The constructor clears the flags on the tree, two levels deep, before listing it. Follow appends
 * a category's id, or all of its children's ids. Unfollow parses the string, removes ids and
 * rebuilds it, and both commands then update the root item's flag. Next submits the string, stores
 * the parsed ids on App.Current if the submission succeeds, and opens the second preferences page;
 * an empty string or Skip opens that page without submitting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Input;
using Acr.UserDialogs;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using TelleRo.Views;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class UserPreferencesFirstPageViewModel : BaseViewModel
    {
        private ObservableRangeCollection<Category> _Categories = new ObservableRangeCollection<Category>();
        private readonly UserService _UserService = new UserService();
        private StringBuilder _FollowedCategory;
        private INavigation _Navigation;
        private ICommand _Follow;
        private ICommand _Unfollow;
        private ICommand _Next;
        private ICommand _Skip;

        public UserPreferencesFirstPageViewModel(INavigation navigation)
        {
            // The items in Constants.Categories are shared objects, so any selection flags set on
            // them earlier are cleared here before they are shown.
            foreach (var item in Constants.Categories)
            {
                if (item.Categories != null)
                {
                    foreach (var childCategory in item.Categories)
                    {
                        childCategory.IsSelected = false;
                    }
                }
                item.IsSelected = false;
            }
            Categories.AddRange(Constants.Categories);
            _Navigation = navigation;
            _FollowedCategory=new StringBuilder();
        }

        public ObservableRangeCollection<Category> Categories
        {
            get => _Categories;
            set => SetProperty(ref _Categories, value);
        }

        public ICommand Follow =>
            _Follow ??= new Command((obj) =>
            {
                var selectedItem = obj as Category;
                if (selectedItem != null)
                {
                    selectedItem.IsSelected = true;
                    // A comma is written only before entries after the first. Following 12 gives
                    // "12"; then following a parent whose children are 3 and 4 gives "12,3,4".
                    var formatString = _FollowedCategory.Length == 0 ? "{0}" : ",{0}";
                    if (selectedItem.Categories != null)
                    {
                        // A parent is recorded by its children's ids, not by its own id.
                        _FollowedCategory.AppendFormat(formatString,
                            string.Join(",",
                                selectedItem.Categories.Select(x => x.CategoryId)));
                        selectedItem.Categories.ForEach(x => x.IsSelected = true);
                    }
                    else
                    {
                        _FollowedCategory.AppendFormat(formatString, selectedItem.CategoryId);
                    }

                    // The root's flag is recomputed here. A root with children is selected only
                    // when every child is; a root without children is simply selected.
                    var rootItem = selectedItem.GetRootItem();
                    if (rootItem != null)
                    {
                        if (rootItem.Categories != null)
                        {
                            rootItem.IsSelected = IsAllChildSelected(rootItem);
                        }
                        else
                        {
                            rootItem.IsSelected = true;
                        }
                    }
                }
            });

        public ICommand Unfollow =>
            _Unfollow ??= new Command((obj) =>
            {
                var selectedItem = obj as Category;
                if (selectedItem != null)
                {
                    selectedItem.IsSelected = false;
                    // For example, with "12,3,4" followed, unfollowing the parent of 3 and 4
                    // leaves [12] and rebuilds the string as "12".
                    var currentFollowedList = ParseHelper.ParseFollowCategory(_FollowedCategory.ToString());
                    // Children's ids are parsed with int.Parse, which throws on a non-numeric id;
                    // a leaf's own id goes through ParseFollowCategory instead.
                    var selectedList = selectedItem.Categories != null
                        ? selectedItem.Categories.Select(x => int.Parse(x.CategoryId)).ToList()
                        : ParseHelper.ParseFollowCategory(selectedItem.CategoryId);
                    // If either list is empty, only the item's own flag is cleared; the string,
                    // the children's flags and the root are left unchanged.
                    if (currentFollowedList.Any() && selectedList.Any())
                    {
                        foreach (var item in selectedList)
                        {
                            // The parsed list holds each id once, so one Remove per id clears it
                            // even when it was added twice.
                            currentFollowedList.Remove(item);
                        }

                        _FollowedCategory.Clear();
                        _FollowedCategory.Append(string.Join(",", currentFollowedList.Select(x => x.ToString())));
                        if (selectedItem.Categories != null)
                        {
                            selectedItem.Categories.ForEach(x => x.IsSelected = false);
                        }

                        //unselect the parent when any of its children is unselected
                        var rootItem = selectedItem.GetRootItem();
                        // Unlike Follow, this only clears the root flag and never sets it.
                        if (rootItem != null && rootItem.Categories != null && !IsAllChildSelected(rootItem))
                        {
                            rootItem.IsSelected = false;
                        }
                    }
                }
            });

        public ICommand Next =>
            _Next ??= new Command(async () =>
            {
                // Nothing is submitted when no category is followed; the flow simply moves on.
                if (string.IsNullOrWhiteSpace(_FollowedCategory.ToString()))
                {
                    await _Navigation.PushModalAsync(new UserPreferencesSecondPage());
                }
                else
                {
                    UserDialogs.Instance.ShowLoading("Loading...");
                    try
                    {
                        var result = await _UserService.FollowCategory(_FollowedCategory.ToString());
                        UserDialogs.Instance.HideLoading();
                        // A null result counts as a failed submission, and the followed ids are
                        // not stored.
                        if (result != null)
                        {
                            App.Current.CategoryIdFollowed = ParseHelper.ParseFollowCategory(_FollowedCategory.ToString());
                            await _Navigation.PushModalAsync(new UserPreferencesSecondPage());
                        }
                        else
                        {
                            await UserDialogs.Instance.AlertAsync("Submit failed", "Error", "OK");
                        }
                    }
                    catch (Exception)
                    {
                        UserDialogs.Instance.HideLoading();
                        await UserDialogs.Instance.AlertAsync("Submit failed", "Error", "OK");
                    }
                }
            });

        public ICommand Skip =>
            _Skip ??= new Command(async () =>
            {
                App.FirebaseAnalytic.TrackEvent(EventName.REGISTER, EventKey.USER_ACTION, "SKIP_FOLLOWING_CATEGORIES_CLICK");
                await _Navigation.PushModalAsync(new UserPreferencesSecondPage());
            });

        private bool IsAllChildSelected(Category category)
        {
            // True when no child has IsSelected false. For children flagged true and false it
            // returns false; for an empty child list it returns true.
            return category.Categories.Any(x => x.IsSelected==false) != true;
        }
    }
}
