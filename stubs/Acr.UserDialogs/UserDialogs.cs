// Stand-in of package Acr.UserDialogs (not served here) for the headless host.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, Clear, Gradient, None }

    public enum InputType { Default, Email, Name, Number, NumericPassword, Password, DecimalNumber, Phone, Url }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Placeholder { get; set; }
        public bool IsCancellable { get; set; } = true;
        public InputType InputType { get; set; } = InputType.Default;

        public PromptConfig SetTitle(string title) { Title = title; return this; }
        public PromptConfig SetMessage(string message) { Message = message; return this; }
        public PromptConfig SetPlaceholder(string placeholder) { Placeholder = placeholder; return this; }
        public PromptConfig SetCancellable(bool cancellable) { IsCancellable = cancellable; return this; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text) { Ok = ok; Text = text; }
        public bool Ok { get; }
        public string Text { get; }
    }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        int PercentComplete { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        Task<PromptResult> PromptAsync(PromptConfig config);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IProgressDialog Progress(string title = null);
    }

    // A dialog waiting for the user; the host reads it and answers with Complete.
    public class PendingDialog
    {
        readonly TaskCompletionSource<PromptResult> _tcs = new TaskCompletionSource<PromptResult>();
        internal PendingDialog(string title, string message, string placeholder, bool cancellable, string okText, string cancelText, InputType inputType)
        {
            Title = title; Message = message; Placeholder = placeholder; IsCancellable = cancellable; OkText = okText; CancelText = cancelText; InputType = inputType;
        }
        public string Title { get; }
        public string Message { get; }
        public string Placeholder { get; }
        public bool IsCancellable { get; }
        public string OkText { get; }
        public string CancelText { get; }
        public InputType InputType { get; }
        internal Task<PromptResult> Task => _tcs.Task;

        // ok=false is cancel (ignored when the dialog cannot be cancelled).
        public bool Complete(bool ok, string text = null)
        {
            if (!ok && !IsCancellable) return false;
            if (!_tcs.TrySetResult(new PromptResult(ok, ok ? text ?? string.Empty : null))) return false;
            UserDialogs.Headless.Remove(this);
            return true;
        }
    }

    public class HeadlessUserDialogs : IUserDialogs
    {
        readonly List<PendingDialog> _pending = new List<PendingDialog>();

        public IReadOnlyList<PendingDialog> Pending { get { lock (_pending) return _pending.ToArray(); } }
        public string LoadingTitle { get; private set; }
        public bool IsLoading { get; private set; }
        public HeadlessProgressDialog CurrentProgress { get; private set; }

        internal void Remove(PendingDialog d) { lock (_pending) _pending.Remove(d); }

        Task<PromptResult> Open(PendingDialog d)
        {
            lock (_pending) _pending.Add(d);
            return d.Task;
        }

        /// <summary>
        /// Nothing is shown in this stub: the prompt is queued in Pending, and its task completes
        /// only when the host calls Complete. Acr.UserDialogs instead shows a native prompt to the
        /// user.
        /// </summary>
        public Task<PromptResult> PromptAsync(PromptConfig config) =>
            Open(new PendingDialog(config.Title, config.Message, config.Placeholder, config.IsCancellable, "Ok", config.IsCancellable ? "Cancel" : null, config.InputType));

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null) =>
            (await Open(new PendingDialog(title, message, null, true, okText ?? "Ok", cancelText ?? "Cancel", InputType.Default))).Ok;

        /// <summary>
        /// This stub only records the title and a flag and ignores maskType, whereas
        /// Acr.UserDialogs shows a loading overlay.
        /// </summary>
        public void ShowLoading(string title = null, MaskType? maskType = null) { LoadingTitle = title; IsLoading = true; }

        public void HideLoading() { IsLoading = false; }

        /// <summary>
        /// Here a progress dialog is only an object holding state, whereas Acr.UserDialogs draws it
        /// on screen.
        /// </summary>
        public IProgressDialog Progress(string title = null)
        {
            var dialog = new HeadlessProgressDialog { Title = title };
            CurrentProgress = dialog;
            dialog.Show();
            return dialog;
        }
    }

    public class HeadlessProgressDialog : IProgressDialog
    {
        int _percent;
        public string Title { get; set; }
        public int PercentComplete { get => _percent; set => _percent = value > 100 ? 100 : value < 0 ? 0 : value; }
        public bool IsShowing { get; private set; }
        public void Show() { IsShowing = true; }
        public void Hide() { IsShowing = false; }
        public void Dispose() { Hide(); }
    }

    public static class UserDialogs
    {
        internal static readonly HeadlessUserDialogs Headless = new HeadlessUserDialogs();
        public static IUserDialogs Instance { get; set; } = Headless;
    }
}
