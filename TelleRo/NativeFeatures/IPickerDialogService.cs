/*
 * Declares an awaitable date prompt that takes an Acr.UserDialogs DatePromptConfig and an optional
 * cancellation token, and resolves with a DatePromptResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;


namespace TelleRo.NativeFeatures
{
    public interface IPickerDialogService
    {
        Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null);
    }
}
