// Stands in for the phone's display of what the portable stand-ins keep for the device: an open side
// menu (SlideOverKit) and popups (Rg.Plugins.Popup) over the page, the dialogs and loading indicator of
// Acr.UserDialogs, the URIs Xamarin.Essentials hands to the device, a swipe on a carousel
// (CarouselView.FormsPlugin) and a push notification the user opens (OneSignal).
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Abstractions;
using Com.OneSignal;
using Rg.Plugins.Popup.Services;
using SlideOverKit;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AndroidDevice
{
    public sealed partial class Screen
    {
        int _launched;

        partial void AddStandInLayers(List<Layer> layers)
        {
            if (_phone.LeafPage is MenuContainerPage page && page.SlideMenu?.IsShown == true)
                layers.Add(new Layer("menu:", page.SlideMenu));
            foreach (var popup in PopupNavigation.Instance.PopupStack)
                layers.Add(new Layer($"popup: {popup.GetType().Name}", popup));
        }

        partial void AddStandInDialogs(List<Dialog> dialogs)
        {
            dialogs.AddRange(DeviceDialogs.Open.Select(dialog => new StandInDialog(dialog)));
        }

        partial void GetStandInLoading(ref string loading)
        {
            loading = DeviceDialogs.Loading ?? loading;
        }

        partial void PollStandIns()
        {
            var opened = Launcher.Opened;
            for (; _launched < opened.Count; _launched++)
                _phone.Opened.Add(opened[_launched].ToString());
        }

        partial void RunStandInCommand(string verb, string argument, ref string error)
        {
            if (verb == "swipe" && (argument == "left" || argument == "right"))
            {
                var roots = Layers().Select(layer => layer.Root).Reverse().Append(_phone.LeafPage).Where(root => root != null);
                var carousel = roots.SelectMany(Descendants).OfType<CarouselViewControl>().FirstOrDefault(c => c.IsSwipeEnabled);
                var count = (carousel?.ItemsSource as ICollection)?.Count ?? carousel?.ItemsSource?.Cast<object>().Count() ?? 0;
                var position = carousel == null ? -1 : carousel.Position + (argument == "left" ? 1 : -1);
                if (position >= 0 && position < count)
                {
                    carousel.Position = position;
                    error = null;
                }
                else if (carousel != null)
                    error = "the carousel is at its end";
            }
            else if (verb == "notify")
            {
                OneSignal.Open(argument.Split(' ').Where(pair => pair.Contains('='))
                    .ToDictionary(pair => pair.Substring(0, pair.IndexOf('=')), pair => (object)pair.Substring(pair.IndexOf('=') + 1)));
                error = null;
            }
        }

        /// <summary>An Acr.UserDialogs dialog on the screen; the back button taps its last button (Cancel, or the only one).</summary>
        sealed class StandInDialog : Dialog
        {
            readonly DeviceDialog _dialog;

            public StandInDialog(DeviceDialog dialog)
            {
                _dialog = dialog;
            }

            public override string Title => _dialog.Title;

            public override string Message => _dialog.Message;

            public override IReadOnlyList<string> Buttons => _dialog.Buttons;

            public override string Input
            {
                get => _dialog.Input;
                set
                {
                    if (_dialog.Input == null)
                        base.Input = value;
                    _dialog.Input = value;
                }
            }

            public override void Tap(string button) => _dialog.Tap(button);

            public override void Cancel() => _dialog.Tap(_dialog.Buttons.Last());
        }
    }
}
