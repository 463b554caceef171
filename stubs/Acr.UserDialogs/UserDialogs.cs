// Stand-in for the Acr.UserDialogs package (not served): the alerts, confirms, loading dialogs and
// toasts the app calls, shown on the device's screen (DeviceScreen.Prompts) and answered there.
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using DeviceScreen;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black, Gradient, Clear, None
    }

    public interface IProgressDialog
    {
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new ScreenUserDialogs();
    }

    /// <summary>
    /// A dialog put on the screen; Dispose takes it off again if the user has not answered it.
    /// </summary>
    class ShownPrompt : IDisposable
    {
        static readonly HashSet<Prompt> claimed = new HashSet<Prompt>();
        Prompt prompt;

        public Task<string> Answer { get; private set; }

        public ShownPrompt(string kind, string title, string message, params string[] buttons)
        {
            Answer = Prompts.Ask(kind, title, message, null, buttons);
            lock (claimed)
            {
                prompt = Prompts.Pending.LastOrDefault(p => p.Kind == kind && p.Title == title && !claimed.Contains(p));
                if (prompt != null)
                    claimed.Add(prompt);
            }
            Answer.ContinueWith(t => { lock (claimed) claimed.Remove(prompt); });
        }

        public void Dispose()
        {
            if (prompt != null && !Answer.IsCompleted)
                Prompts.Answer(prompt, null);
        }
    }

    class ProgressDialog : IProgressDialog
    {
        readonly string title;
        readonly string cancelText;
        readonly Action onCancel;
        ShownPrompt shown;

        public ProgressDialog(string title, Action onCancel, string cancelText)
        {
            this.title = title;
            this.onCancel = onCancel;
            this.cancelText = cancelText;
        }

        public bool IsShowing { get { return shown != null && !shown.Answer.IsCompleted; } }

        public void Show()
        {
            if (IsShowing)
                return;
            shown = cancelText == null ? new ShownPrompt("loading", title, null) : new ShownPrompt("loading", title, null, cancelText);
            shown.Answer.ContinueWith(t => { if (t.Result != null && t.Result == cancelText) onCancel?.Invoke(); });
        }

        public void Hide()
        {
            shown?.Dispose();
        }
    }

    class ScreenUserDialogs : IUserDialogs
    {
        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            return new ShownPrompt("alert", title, message, okText ?? "OK");
        }

        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            return Prompts.Ask("alert", title, message, null, okText ?? "OK");
        }

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            okText = okText ?? "OK";
            return await Prompts.Ask("confirm", title, message, null, okText, cancelText ?? "Cancel") == okText;
        }

        /// <summary>
        /// The dismissTimer is ignored and the returned handle's Dispose does nothing, whereas
        /// Acr.UserDialogs uses the timer for how long the toast shows and dismisses the toast when
        /// its handle is disposed.
        /// </summary>
        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            Prompts.Toast(title);
            return new ToastShown();
        }

        /// <summary>
        /// maskType is ignored in this stub; Acr.UserDialogs uses it for the backdrop behind the
        /// loading dialog.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new ProgressDialog(title, onCancel, cancelText);
            if (show)
                dialog.Show();
            return dialog;
        }

        class ToastShown : IDisposable
        {
            public void Dispose()
            {
            }
        }
    }
}
