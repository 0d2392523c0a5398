/*
 * Attaches to a BorderlessEditor and, when the editor raises Completed, runs a bindable command
 * with the editor's text, refusing blank input with an alert. OnAttachedTo stores the editor and
 * subscribes to its BindingContextChanged and Completed events, and OnDetachingFrom removes both.
 * The behavior copies the editor's binding context onto itself so that a TextChangedCommand
 * binding resolves against the editor's view model.
 */
using System;
using System.Windows.Input;
using Acr.UserDialogs;
using TelleRo.Controls;
using Xamarin.Forms;

namespace TelleRo.Behaviors
{
    public class TextChangedBehavior : Behavior<BorderlessEditor>
    {
        public ICommand TextChangedCommand
        {
            get { return (ICommand)GetValue(TextChangedCommandProperty); }
            set { SetValue(TextChangedCommandProperty, value); }
        }

        public static readonly BindableProperty TextChangedCommandProperty =
        BindableProperty.Create(nameof(TextChangedCommand), typeof(ICommand), typeof(TextChangedBehavior), null);
        public BorderlessEditor AssociatedObject { get; private set; }

        protected override void OnAttachedTo(BorderlessEditor bindable)
        {
            base.OnAttachedTo(bindable);

            AssociatedObject = bindable;

            bindable.BindingContextChanged += Bindable_BindingContextChanged;

            bindable.Completed += OnCompleted;
        }

        void OnCompleted(object sender, EventArgs e)
        {
            // CanExecute is checked before the blank test, so a command that refuses the text gets
            // neither the alert nor the reset.
            if (TextChangedCommand != null && TextChangedCommand.CanExecute(AssociatedObject.Text))
            {
                // Whitespace-only text such as "   " counts as blank, so the user is alerted and
                // the editor is cleared instead of the command running.
                if (string.IsNullOrWhiteSpace(AssociatedObject.Text))
                {
                    UserDialogs.Instance.Alert("Comment cannot be blank", "Error", "OK");
                    AssociatedObject.Text = "";
                }
                else
                    TextChangedCommand.Execute(AssociatedObject.Text);

            }
        }

        void Bindable_BindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A behavior does not inherit its element's BindingContext, so its own bindings have
            // no source unless the context is copied here.
            BindingContext = AssociatedObject.BindingContext;
        }

        protected override void OnDetachingFrom(BorderlessEditor bindable)
        {
            bindable.BindingContextChanged -= Bindable_BindingContextChanged;

            bindable.Completed -= OnCompleted;
            base.OnDetachingFrom(bindable);
        }
    }
}
