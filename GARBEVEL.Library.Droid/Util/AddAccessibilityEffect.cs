/*
 * Applies the shared AccessibilityEffect attached properties to the native Android view. The label
 * becomes the view's ContentDescription, and the in-tree flag becomes its Focusable setting. Both
 * are set when the effect attaches, and each is set again when its own property changes on the
 * element.
 */
using System;
using Android.Runtime;
using GARBEVEL.Library.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace GARBEVEL.Library.Droid.Util
{
    /// <summary>
    /// Add accessibility effect.
    /// </summary>
    public class AddAccessibilityEffect : PlatformEffect
    {
        /// <summary>
        /// Raises the attached event.
        /// </summary>
        /// <returns>The attached.</returns>
        protected override void OnAttached()
        {
            // A failure here is written to the console, and the effect stays attached without the
            // values.
            try
            {
                Control.ContentDescription = AccessibilityEffect.GetAccessibilityLabel(Element);
                Control.Focusable = AccessibilityEffect.GetInAccessibleTree(Element);
            }
            catch (Exception theException)
            {
                Console.WriteLine("Cannot set property on attached control. Error: {0}", theException.Message);
            }
        }

        /// <summary>
        /// Raises the detached event.
        /// </summary>
        protected override void OnDetached()
        {
        }

        /// <summary>
        /// Raises the element property changed event.
        /// </summary>
        /// <param name="args">Arguments.</param>
        protected override void OnElementPropertyChanged(System.ComponentModel.PropertyChangedEventArgs args)
        {
            // Changes to any other property are ignored, and only the matching native value is
            // refreshed.
            if (args.PropertyName == AccessibilityEffect.AccessibilityLabelProperty.PropertyName)
            {
                Control.ContentDescription = AccessibilityEffect.GetAccessibilityLabel(Element);
            }
            else if (args.PropertyName == AccessibilityEffect.InAccessibleTreeProperty.PropertyName)
            {
                Control.Focusable = AccessibilityEffect.GetInAccessibleTree(Element);
            }
        }
    }
}
