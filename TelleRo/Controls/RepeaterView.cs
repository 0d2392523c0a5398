/*
 * A StackLayout that builds one child view per item of ItemsSource from ItemTemplate and keeps the
 * children in step when the source raises collection-change notifications. ItemsChanged runs
 * whenever ItemsSource is set. It detaches the handler from the old collection, clears the
 * children, hooks a new handler onto the new collection if that collection is observable, and then
 * renders every current item. AddChildView and RemoveChildView serve both the initial rendering
 * and the change handler, and they match children to items through BindingContext. ItemTemplate
 * must be set before items arrive, because AddChildView calls CreateContent on it.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace TelleRo.Controls
{
    public class RepeaterView : StackLayout
    {
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create("ItemTemplate", typeof(DataTemplate), typeof(RepeaterView), null, BindingMode.OneWay);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(RepeaterView), Enumerable.Empty<object>(), BindingMode.OneWay, null, ItemsChanged);

        public IEnumerable ItemsSource
        {
            get
            {
                return (IEnumerable)GetValue(ItemsSourceProperty);
            }

            set
            {
                SetValue(ItemsSourceProperty, value);
            }
        }

        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }

            set
            {
                SetValue(ItemTemplateProperty, value);
            }
        }

        /// <summary>
        /// Holds the handler last subscribed to an observable source, so ItemsChanged can
        /// unsubscribe it when ItemsSource is replaced.
        /// </summary>
        private NotifyCollectionChangedEventHandler _CollectionChanged;

        private static void ItemsChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // The old source no longer changes the children.
            if (oldvalue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= ((RepeaterView)bindable)._CollectionChanged;

            // A null source returns before the children are cleared, so the previous items' views
            // stay on screen.
            if (newvalue == null)
            {
                return;
            }
            var repeater = (RepeaterView)bindable;

            repeater.Children.Clear();

            if (newvalue is INotifyCollectionChanged notifyCollection)
            {
                // New items are appended at the end, not at their collection index; old items
                // remove the child bound to that instance; a reset rebuilds the children.
                notifyCollection.CollectionChanged += repeater._CollectionChanged = (sender, args) =>
                {
                    // A Reset raised by clearing an ObservableCollection carries no item lists, so
                    // only this rebuild from the sender's current contents runs.
                    if (args.Action == NotifyCollectionChangedAction.Reset)
                    {
                        repeater.Children.Clear();
                        foreach (var item in (IEnumerable)sender)
                        {
                            AddChildView(item, repeater);
                        }
                    }

                    if (args.NewItems != null)
                    {
                        foreach (var newItem in args.NewItems)
                        {
                            AddChildView(newItem, repeater);
                        }
                    }

                    // For a Move, both lists hold the same item. A second view is appended first,
                    // then the first child bound to that item, which is the original, is removed,
                    // so the item ends up last.
                    if (args.OldItems != null)
                    {
                        foreach (var oldItem in args.OldItems)
                        {
                            RemoveChildView(oldItem, repeater);
                        }
                    }
                };
            }

            // Items already in the source are rendered after the handler is attached. For example,
            // a three-item list yields three children in enumeration order.
            foreach (var item in (IEnumerable)newvalue)
            {
                AddChildView(item, repeater);
            }
        }

        private static void AddChildView(object viewModel, RepeaterView repeater)
        {
            // CreateContent runs once per item, so each child gets its own view instance.
            var content = repeater.ItemTemplate.CreateContent();

            if (!(content is View) && !(content is ViewCell))
            {
                throw new Exception($"content - Invalid visual object: {content.GetType()}");
            }

            // A ViewCell template is unwrapped to its View, so cell templates written for list
            // views can be reused here.
            var view = content is View ? content as View : (content as ViewCell).View;

            view.BindingContext = viewModel;

            repeater.Children.Add(view);
        }

        private static void RemoveChildView(object viewModel, RepeaterView repeater)
        {
            View target = null;
            foreach (var child in repeater.Children)
            {
                // On object operands, == compares references, so only a child bound to that exact
                // instance matches. An equal copy or a separately boxed value does not match.
                if (child.BindingContext == viewModel)
                {
                    target = child;
                    break;
                }
            }

            repeater.Children.Remove(target);
        }
    }
}
