/*
 * Attaches to an Entry and, when the user completes input, runs the bindable CompletedCommand with
 * the entry's current text if the command is set and CanExecute accepts that text. Attaching
 * stores the entry and subscribes to its BindingContextChanged and Completed events, and detaching
 * unsubscribes both. The entry's binding context is mirrored onto the behavior so that a binding
 * on CompletedCommand resolves against the same view model. Empty or blank text is passed to the
 * command unchanged.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace TelleRo.Behaviors
{
    public class TextCompleteBehavior : Behavior<Entry>
    {
        public ICommand CompletedCommand
        {
            get { return (ICommand)GetValue(CompletedCommandProperty); }
            set { SetValue(CompletedCommandProperty, value); }
        }

        public static readonly BindableProperty CompletedCommandProperty =
        BindableProperty.Create(nameof(CompletedCommand), typeof(ICommand), typeof(TextCompleteBehavior), null);
        public Entry AssociatedObject { get; private set; }

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);

            AssociatedObject = bindable;

            bindable.BindingContextChanged += Bindable_BindingContextChanged;

            bindable.Completed += OnCompleted;
        }

        void OnCompleted(object sender, EventArgs e)
        {
            if (CompletedCommand != null && CompletedCommand.CanExecute(AssociatedObject.Text))
            {
                CompletedCommand.Execute(AssociatedObject.Text);

            }
        }

        void Bindable_BindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            base.OnDetachingFrom(bindable);

            bindable.BindingContextChanged -= Bindable_BindingContextChanged;

            bindable.Completed -= OnCompleted;
        }
    }
}
