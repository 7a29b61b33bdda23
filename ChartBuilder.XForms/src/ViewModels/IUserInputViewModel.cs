/*
 * Standalone prompt contract for collecting one string. It has settable header, input, validation
 * and button texts, done and close commands, and an awaitable string result.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IUserInputViewModel
    {
        string HeaderText { get; set; }

        string UserInput { get; set; }

        string ValidationText { get; set; }

        string ButtonText { get; set; }

        ICommand DoneCommand { get; }

        ICommand CloseCommand { get; }

        Task<string> GetResultAsync();
    }
}
