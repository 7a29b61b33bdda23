// Stands in for the device's dialogs: the text screen shows the title, message and numbered choices, `choose N` answers.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ChartBuilder.Host
{
    public static class Dialogs
    {
        public class Dialog
        {
            public string Title { get; set; }
            public string Message { get; set; }
            public string[] Choices { get; set; }
            public TaskCompletionSource<string> Answer { get; } = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        private static readonly List<Dialog> _pending = new List<Dialog>();

        public static Dialog Current
        {
            get { lock (_pending) return _pending.LastOrDefault(); }
        }

        // Shows a dialog; the task gives the caption chosen.
        public static Task<string> ShowAsync(string title, string message, params string[] choices)
        {
            var dialog = new Dialog { Title = title, Message = message, Choices = choices.Where(c => !string.IsNullOrEmpty(c)).ToArray() };
            lock (_pending)
                _pending.Add(dialog);
            return dialog.Answer.Task;
        }

        public static bool Choose(int number)
        {
            var dialog = Current;
            if (dialog == null || number < 1 || number > dialog.Choices.Length)
                return false;
            lock (_pending)
                _pending.Remove(dialog);
            dialog.Answer.SetResult(dialog.Choices[number - 1]);
            return true;
        }
    }
}
