/*
 * Drives a text-prompt dialog that delivers its outcome through one task. Callers await
 * GetResultAsync while the view binds the header, input, validation and button text and invokes
 * the two commands. Close completes the task with null. Done completes it with the typed text, or,
 * when the text is empty or whitespace, copies ValidationText into VisibleValidationText and
 * leaves the task pending. The task can complete only once, so whichever command finishes it first
 * decides the result.
 */
using GalaSoft.MvvmLight;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using System;

namespace ChartBuilder.XForms.ViewModels
{
    public class UserInputViewModel : ViewModelBase, IUserInputViewModel
    {
        /// <summary>
        /// There is one source per instance, so each dialog yields one result. TrySetResult means a
        /// second Close or Done after completion does nothing instead of throwing.
        /// </summary>
        private TaskCompletionSource<string> taskCompletionSource { get; } = new TaskCompletionSource<string>();

        public UserInputViewModel()
        {
            CloseCommand = new RelayCommand(Close);
            DoneCommand = new RelayCommand(Done);
        }

        private string headerText;
        public string HeaderText
        {
            get => headerText;
            set
            {
                if (string.Equals(headerText, value, StringComparison.Ordinal)) { return; }
                headerText = value;
                RaisePropertyChanged();
            }
        }

        private string userInput;
        public string UserInput
        {
            get => userInput;
            set
            {
                if (string.Equals(userInput, value, StringComparison.Ordinal)) { return; }
                userInput = value;
                RaisePropertyChanged();
            }
        }

        private string validationText;
        public string ValidationText
        {
            get => validationText;
            set
            {
                if (string.Equals(validationText, value, StringComparison.Ordinal)) { return; }
                validationText = value;
                RaisePropertyChanged();
            }
        }

        private string visibleValidationText;
        public string VisibleValidationText
        {
            get => visibleValidationText;
            // Only Done sets this, so the message stays empty until the user first tries to submit
            // blank input.
            private set
            {
                if (string.Equals(visibleValidationText, value, StringComparison.Ordinal)) { return; }
                visibleValidationText = value;
                RaisePropertyChanged();
            }
        }

        private string buttonText;
        public string ButtonText
        {
            get => buttonText;
            set
            {
                if (string.Equals(buttonText, value, StringComparison.Ordinal)) { return; }
                buttonText = value;
                RaisePropertyChanged();
            }
        }

        public ICommand CloseCommand { get; }

        public ICommand DoneCommand { get; }

        public Task<string> GetResultAsync() => taskCompletionSource.Task;

        private void Close() => taskCompletionSource.TrySetResult(null);

        private void Done()
        {
            // Input such as null, "" or "   " is rejected here: the prepared message is made
            // visible and the task stays pending.
            if (string.IsNullOrWhiteSpace(UserInput)) { VisibleValidationText = ValidationText; return; }

            taskCompletionSource.TrySetResult(UserInput);
        }
    }
}
