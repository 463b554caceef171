// Part of the Android stand-in: what the stand-in packages (dialogs, permission prompts, the barcode
// scanner) put on the device's screen and wait for. The launcher's screen prints the pending prompts
// and answers them from the typed commands; a test answers them through Answer.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DeviceScreen
{
    public class Prompt
    {
        public string Kind { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public string[] Buttons { get; set; }
        /// <summary>Name of the text field the prompt holds (null: none), and its typed text.</summary>
        public string InputName { get; set; }
        public string Input { get; set; }
        internal TaskCompletionSource<string> Answered = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    public static class Prompts
    {
        private static readonly object sync = new object();
        private static readonly List<Prompt> pending = new List<Prompt>();
        private static readonly List<string> toasts = new List<string>();

        /// <summary>Raised when a prompt or toast is shown or answered.</summary>
        public static event Action Changed;

        public static List<Prompt> Pending { get { lock (sync) return new List<Prompt>(pending); } }

        /// <summary>Toasts shown since the last call, which empties the list.</summary>
        public static List<string> TakeToasts()
        {
            lock (sync)
            {
                var shown = new List<string>(toasts);
                toasts.Clear();
                return shown;
            }
        }

        /// <summary>Shows a prompt and waits for the button the user taps.</summary>
        public static Task<string> Ask(string kind, string title, string message, string inputName, params string[] buttons)
        {
            var prompt = new Prompt { Kind = kind, Title = title, Message = message, InputName = inputName, Buttons = buttons };
            lock (sync)
                pending.Add(prompt);
            Changed?.Invoke();
            return prompt.Answered.Task;
        }

        public static void Answer(Prompt prompt, string button)
        {
            lock (sync)
                pending.Remove(prompt);
            prompt.Answered.TrySetResult(button);
            Changed?.Invoke();
        }

        public static void Toast(string message)
        {
            lock (sync)
                toasts.Add(message);
            Changed?.Invoke();
        }
    }
}
