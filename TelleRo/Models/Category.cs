/*
 * Models one node of a selectable category tree that views bind to. Categories holds the children,
 * ParentItem points back up, and GetRootItem climbs those links to the top. IsSelected and
 * IsNotSelected are kept opposite through BaseViewModel's SetProperty, so bindings on either one
 * refresh together. Traverse and ChangeState loop over Categories directly, so it must be non-null
 * on every node they reach.
 */
using Xamarin.Forms;
using TelleRo.Helpers;
using TelleRo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelleRo.Models
{
    [System.Diagnostics.DebuggerDisplay("{CategoryId} - {IsSelected} - {Title}")]
    public class Category : BaseViewModel
    {
        public Category()
        {
            // New nodes start unhighlighted, with a transparent fill and a gray border.
            BackgroundColor = Color.Transparent;
            BorderColor = Color.Gray;
        }

        public string Description { get; set; }
        #region Tree Structure
        private bool _IsSelected = false;
        private bool _IsNotSelected = true;
        #endregion
        public List<Category> Categories { get; set; }

        public Category ParentItem { get; set; }
        public string CategoryId { get; set; }
        public Color BackgroundColor { get; set; }
        public Color BorderColor { get; set; }
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                SetProperty(ref _IsSelected, value);                
                // Setting IsSelected also sets its inverse, so IsNotSelected never has to be set
                // separately.
                IsNotSelected = !value;
            }
        }

        public bool IsNotSelected
        {
            get
            {
                return _IsNotSelected;
            }
            set
            {
                SetProperty(ref _IsNotSelected, value);
            }
        }
        

        public bool IsChildExist => Categories != null &&  Categories.Any();
        public bool IsChildNotExist => !IsChildExist;
        /// <summary>
        /// Each child takes 62 units, so three children give 186 and a leaf gives 0.
        /// </summary>
        public double ChildHeight => IsChildExist ? Categories.Count * 62 : 0;

        /// <summary>
        /// Invokes the action on this node before its children, recursing depth first through the
        /// whole subtree.
        /// </summary>
        public void Traverse(Action<Category> action)
        {
            action.Invoke(this);
            foreach (var child in Categories)
            {
                child.Traverse(action);
            }
        }

        public void Traverse()
        {
            foreach (var child in Categories)
            {
                child.Traverse();
            }
        }

        /// <summary>
        /// Compares by reference and sets state only on this node or one direct child; the loop
        /// stops at the first child that matches.
        /// </summary>
        public void ChangeState(Category category, bool isSelected)
        {
            if (category == this)
            {
                category.IsSelected = isSelected;
            }
            else
            {
                foreach (var child in Categories)
                {
                    if (child == category)
                    {
                        child.IsSelected = isSelected;
                        return;
                    }
                    else
                    {
                        child.Traverse();
                    }
                }
            }
        }

        public Category GetRootItem()
        {
            Category item = this;
            // Follows ParentItem until it reaches a node without one; a node with no parent
            // returns itself.
            while (item.ParentItem != null)
            {
                item = item.ParentItem;
            }
            return item;
        }
    }
}
