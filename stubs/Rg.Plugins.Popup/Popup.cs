// Stand-in for the Rg.Plugins.Popup package, which can't be had here. Pushed popup pages stack up in
// PopupNavigation.Instance.PopupStack, which the device shows over the visible page (and sends them
// Appearing / Disappearing as they come and go); popping removes the top one.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        /// <summary>
        /// A tap outside the popup's content; true closes the popup.
        /// </summary>
        protected virtual bool OnBackgroundClicked()
        {
            return true;
        }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        sealed class PopupStackNavigation : IPopupNavigation
        {
            readonly List<PopupPage> _Stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack
            {
                get { lock (_Stack) return _Stack.ToList(); }
            }

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                lock (_Stack)
                {
                    if (_Stack.Contains(page))
                        throw new InvalidOperationException("The page has already been pushed.");
                    _Stack.Add(page);
                }
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                lock (_Stack)
                {
                    if (_Stack.Count == 0)
                        throw new IndexOutOfRangeException("No popup page to pop.");
                    _Stack.RemoveAt(_Stack.Count - 1);
                }
                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            return PopupNavigation.Instance.PopAsync(animate);
        }
    }
}
