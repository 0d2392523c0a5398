/*
 * Passes date prompt requests straight to Acr.UserDialogs, so shared code reaches the platform
 * date picker through IPickerDialogService; the result and any cancellation come from that
 * library.
 */
using Acr.UserDialogs;
using TelleRo.NativeFeatures;
using System.Threading;
using System.Threading.Tasks;

[assembly: Xamarin.Forms.Dependency(typeof(TelleRo.Droid.NativeFeatures.PickerDialogService))]

namespace TelleRo.Droid.NativeFeatures
{
    public class PickerDialogService : IPickerDialogService
    {
        public Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = default)
        {
            return UserDialogs.Instance.DatePromptAsync(config, cancelToken);
        }
    }
}
