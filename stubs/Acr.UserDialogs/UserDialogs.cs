// Stand-in for the Acr.UserDialogs package, which can't be had here. Alerts, action sheets and date
// prompts are opened on the device (DeviceDialogs.Open) and wait there until the user taps one of
// their buttons; the loading indicator shows its title in DeviceDialogs.Loading until it is hidden.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Has no members here, unlike the package, whose MaskType offers styles such as Black and
    /// Clear; the stub ignores every maskType argument.
    /// </summary>
    public enum MaskType
    {
    }

    public class DatePromptConfig
    {
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public DateTime? MaximumDate { get; set; }
        public DateTime? SelectedDate { get; set; }
    }

    public class DatePromptResult
    {
        public DatePromptResult(bool ok, DateTime selectedDate)
        {
            Ok = ok;
            SelectedDate = selectedDate;
        }

        public bool Ok { get; }
        public DateTime SelectedDate { get; }
    }

    public interface IProgressDialog : IDisposable
    {
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons);
        Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogsImplementation();
    }

    /// <summary>
    /// A dialog open on the device: the device shows it and taps one of its buttons.
    /// </summary>
    public sealed class DeviceDialog
    {
        readonly Action<string, DeviceDialog> _Answer;

        internal DeviceDialog(string title, string message, IEnumerable<string> buttons, string input, Action<string, DeviceDialog> answer)
        {
            Title = title;
            Message = message;
            Buttons = buttons.Where(x => x != null).ToList();
            Input = input;
            _Answer = answer;
        }

        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>
        /// The typed date of a date prompt; null for every other dialog.
        /// </summary>
        public string Input { get; set; }

        public void Tap(string button)
        {
            if (!Buttons.Contains(button))
                throw new ArgumentException($"The dialog has no button \"{button}\".", nameof(button));
            if (DeviceDialogs.Close(this))
                _Answer(button, this);
        }
    }

    /// <summary>
    /// What the dialogs show on the device: the open dialogs, oldest first, and the loading title.
    /// </summary>
    public static class DeviceDialogs
    {
        static readonly object Gate = new object();
        static readonly List<DeviceDialog> _Open = new List<DeviceDialog>();
        static readonly List<ProgressDialog> _Progress = new List<ProgressDialog>();

        public static IReadOnlyList<DeviceDialog> Open
        {
            get { lock (Gate) return _Open.ToList(); }
        }

        public static string Loading
        {
            get { lock (Gate) return _Progress.LastOrDefault()?.Title; }
        }

        internal static void Show(DeviceDialog dialog)
        {
            lock (Gate) _Open.Add(dialog);
        }

        internal static bool Close(DeviceDialog dialog)
        {
            lock (Gate) return _Open.Remove(dialog);
        }

        internal static void ShowProgress(ProgressDialog dialog)
        {
            lock (Gate)
            {
                _Progress.Remove(dialog);
                _Progress.Add(dialog);
            }
        }

        internal static bool HideProgress(ProgressDialog dialog)
        {
            lock (Gate) return _Progress.Remove(dialog);
        }

        internal static bool IsShowing(ProgressDialog dialog)
        {
            lock (Gate) return _Progress.Contains(dialog);
        }
    }

    sealed class ProgressDialog : IProgressDialog
    {
        public ProgressDialog(string title)
        {
            Title = title ?? "Loading";
        }

        public string Title { get; set; }
        public bool IsShowing => DeviceDialogs.IsShowing(this);
        public void Show() => DeviceDialogs.ShowProgress(this);
        public void Hide() => DeviceDialogs.HideProgress(this);
        public void Dispose() => Hide();
    }

    public class UserDialogsImplementation : IUserDialogs
    {
        readonly ProgressDialog _Loading = new ProgressDialog(null);

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            var dialog = new DeviceDialog(title, message, new[] { okText ?? "OK" }, null, (button, d) => { });
            DeviceDialogs.Show(dialog);
            return new Closer(dialog);
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null)
        {
            return Ask(title, message, new[] { okText ?? "OK" }, null, (button, dialog) => true, cancelToken);
        }

        public Task<string> ActionSheetAsync(string title, string cancel, string destructive, CancellationToken? cancelToken = null, params string[] buttons)
        {
            var shown = (buttons ?? new string[0]).Concat(new[] { destructive, cancel });
            return Ask(title, null, shown, null, (button, dialog) => button, cancelToken);
        }

        public Task<DatePromptResult> DatePromptAsync(DatePromptConfig config, CancellationToken? cancelToken = null)
        {
            var start = config.SelectedDate ?? DateTime.Today;
            // The package shows a native date picker. This stub instead reads the date typed into
            // Input, which starts as the start date in yyyy-MM-dd form. It keeps the start date
            // when the text does not parse and lowers a later date to MaximumDate.
            return Ask(null, null, new[] { config.OkText, config.CancelText }, start.ToString("yyyy-MM-dd"), (button, dialog) =>
            {
                var date = DateTime.TryParse(dialog.Input, out var typed) ? typed.Date : start.Date;
                if (config.MaximumDate.HasValue && date > config.MaximumDate.Value)
                    date = config.MaximumDate.Value.Date;
                return new DatePromptResult(button == config.OkText, date);
            }, cancelToken);
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            _Loading.Title = title ?? "Loading";
            _Loading.Show();
        }

        public void HideLoading() => _Loading.Hide();

        /// <summary>
        /// onCancel and cancelText are ignored, so this loading dialog never has a cancel button,
        /// whereas the package shows one for them.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new ProgressDialog(title);
            if (show)
                dialog.Show();
            return dialog;
        }

        static Task<T> Ask<T>(string title, string message, IEnumerable<string> buttons, string input, Func<string, DeviceDialog, T> answer, CancellationToken? cancelToken)
        {
            var source = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var dialog = new DeviceDialog(title, message, buttons, input, (button, d) => source.TrySetResult(answer(button, d)));
            DeviceDialogs.Show(dialog);
            cancelToken?.Register(() =>
            {
                if (DeviceDialogs.Close(dialog))
                    source.TrySetCanceled();
            });
            return source.Task;
        }

        sealed class Closer : IDisposable
        {
            readonly DeviceDialog _Dialog;

            public Closer(DeviceDialog dialog)
            {
                _Dialog = dialog;
            }

            public void Dispose() => DeviceDialogs.Close(_Dialog);
        }
    }
}
