/*
 * Builds the subcategory strip from a collection of keys and names, puts the "ALL" entry first and
 * keeps the selected entry highlighted. The constructor selects the first entry without sending a
 * message. Later selections recolour the previous entry and send "SubcategorySelected" with the
 * new one through MessagingCenter.
 */
using System.Collections.Specialized;
using System.Linq;
using TelleRo.Helpers;
using TelleRo.Models;
using TelleRo.Services;
using Xamarin.Forms;

namespace TelleRo.ViewModels
{
    public class SelectSubcategoryViewModel : BaseViewModel
    {
        private ObservableRangeCollection<Subcategory> _Subcategories;
        private Subcategory _SelectedSubcategory;
        public SelectSubcategoryViewModel(NameValueCollection subcategories)
        {

            Subcategories = new ObservableRangeCollection<Subcategory>();
            if (subcategories != null)
            {
                // Each key becomes CategoryId and its value becomes Name. For example,
                // {"7":"News","0":"ALL"} gives News, ALL, and the move below then puts ALL first.
                var localSubcategories = subcategories.AllKeys.Select(key => new Subcategory
                {
                    Name = subcategories[key],
                    CategoryId = key,
                    TextColor = Color.Black,
                    BackgroundColor = Color.White
                }).ToList();

                // The match is exact and case-sensitive, so an entry named "All" stays where it
                // is.
                int allIndex = localSubcategories.FindIndex(x => x.Name == "ALL");
                Subcategories.AddRange(localSubcategories);
                if (allIndex >= 0)
                {
                    Subcategories.Move(allIndex, 0);
                }
            }

            if (Subcategories.Count > 0)
            {
                Subcategories[0].TextColor = Color.White;
                Subcategories[0].BackgroundColor = Color.Gray;
                SelectedSubcategory = Subcategories[0];
            }
        }

        public ObservableRangeCollection<Subcategory> Subcategories
        {
            get => _Subcategories;
            set => _Subcategories = value;
        }

        public Subcategory SelectedSubcategory
        {
            get => _SelectedSubcategory;
            set
            {
                // The message is skipped while nothing has been selected yet, which is the
                // constructor's case. Selecting the same entry again sends the message again.
                if (_SelectedSubcategory != null)
                {
                    _SelectedSubcategory.TextColor = Color.Black;
                    _SelectedSubcategory.BackgroundColor = Color.White;
                    MessagingCenter.Send(this, "SubcategorySelected", value);
                }

                _SelectedSubcategory = value;
                _SelectedSubcategory.TextColor = Color.White;
                _SelectedSubcategory.BackgroundColor = Color.Gray;
            }
        }
    }
}
