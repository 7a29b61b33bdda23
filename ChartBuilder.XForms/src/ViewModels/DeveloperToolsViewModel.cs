/*
 * Lets the developer screen switch between production and test servers. The command's string
 * parameter selects the environment through IApiEnvironmentService, and IsProductionSelected reads
 * the current state back from that service.
 */
using ChartBuilder.Core.Services;
using GalaSoft.MvvmLight.Command;
using System.Windows.Input;

namespace ChartBuilder.XForms.ViewModels
{
    public class DeveloperToolsViewModel: FormsViewModel, IDeveloperToolsViewModel
    {
        private IApiEnvironmentService _apiEnvironmentService;


        public DeveloperToolsViewModel(IApiEnvironmentService apiEnvironmentService)
        {
            _apiEnvironmentService = apiEnvironmentService;

            SelectEnvironmentCommand = new RelayCommand<string>(x => SelectEnvironment(x));
        }

        public ICommand SelectEnvironmentCommand { get; }

        public bool IsProductionSelected => _apiEnvironmentService.IsProduction;

        /// <summary>
        /// bool.Parse accepts only "True" or "False" in any case and throws on other text.
        /// IsProductionSelected is computed, so its change is raised by hand.
        /// </summary>
        private void SelectEnvironment(string isProduction)
        {
            _apiEnvironmentService.ChangeEnvironment(bool.Parse(isProduction));

            RaisePropertyChanged(nameof(IsProductionSelected));
        }
    }
}
