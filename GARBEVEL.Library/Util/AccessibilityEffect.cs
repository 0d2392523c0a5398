using Xamarin.Forms;

namespace GARBEVEL.Library.Util
{
    /// <summary>
    /// Accessibility properties a view carries for the platform's accessibility effect: the label a screen
    /// reader speaks, and whether the view is in the accessibility tree (it is unless set otherwise).
    /// </summary>
    public static class AccessibilityEffect
    {
        public static readonly BindableProperty AccessibilityLabelProperty =
            BindableProperty.CreateAttached("AccessibilityLabel", typeof(string), typeof(AccessibilityEffect), null);

        public static readonly BindableProperty InAccessibleTreeProperty =
            BindableProperty.CreateAttached("InAccessibleTree", typeof(bool), typeof(AccessibilityEffect), true);

        public static string GetAccessibilityLabel(BindableObject view)
        {
            return (string)view.GetValue(AccessibilityLabelProperty);
        }

        public static bool GetInAccessibleTree(BindableObject view)
        {
            return (bool)view.GetValue(InAccessibleTreeProperty);
        }
    }
}
