using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TelleRo.Helpers
{
    /// <summary>
    /// Keeps a list of titled views for in-app back navigation; the newest is last.
    /// </summary>
    public class Backstackhelper
    {
        /// <summary>
        /// Null until the first add, so every reader checks for null first.
        /// </summary>
        public List<CustomView> Backstack { get; private set; }

        /// <summary>
        /// This method adds a CustomView to the backstack
        /// </summary>
        /// <param name="title"></param>
        /// <param name="view"></param>
        public void AddToBackStack(string title, View view)
        {
            if (Backstack == null)
            {
                Backstack = new List<CustomView>();
            }

            Backstack.Add(new CustomView(title, view));
        }

        /// <summary>
        /// This method drops the current CustomView and returns the previous one in the backstack
        /// </summary>
        /// <returns></returns>
        public CustomView PopBackstack()
        {
            if (Backstack == null || !Backstack.Any())
            {
                return null;
            }
            else
            {
                // With more than one entry the current view is dropped first. The view then taken
                // off and returned is the one beneath it.
                if (Backstack.Count > 1)
                {
                    Backstack.RemoveAt(Backstack.Count - 1);
                }
                // With a single entry, that entry itself is removed and returned, leaving the
                // stack empty.
                var customView = Backstack.Last();
                Backstack.Remove(customView);
                return customView;
            }
        }

        public void ClearBackstack()
        {
            // A null or empty stack is left as it is; nothing is created.
            if (Backstack == null || Backstack.Count == 0)
                return;
            Backstack.Clear();
        }

        public bool IsEmpty()
        {
            // A stack that was never created counts as empty.
            if (Backstack == null || Backstack.Count < 1)
            {
                return true;
            }
            return false;
        }
    }
}
