/*
 * The help and support form. The Issue navigation argument picks the page title: a general
 * request, or a suggested change to the chart being viewed, whose title and ID then lead the
 * text. Send checks connectivity, validates the text with HelpAndSupportViewModelValidator and
 * sends it through the help service with the account's user name as the reply address; on
 * success the page closes and a confirmation is shown, otherwise the service's message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.ViewModel.Validators;
using GalaSoft.MvvmLight.Command;

namespace ChartBuilder.XForms.ViewModels
{
    public class HelpAndSupportViewModel : FormsViewModel, IFormsHelpAndSupportViewModel, IHelpAndSupportViewModel
    {
        private readonly IHelpService _helpService;
        private HelpAndSupportIssue _issue;
        private string _issueText;
        private string _issueValidationText;

        public HelpAndSupportViewModel(IHelpService helpService)
        {
            _helpService = helpService;

            CloseCommand = new RelayCommand(async () => await CloseAsync());
            SendCommand = new RelayCommand(async () => await SendAsync());
        }

        public ICommand CloseCommand { get; }

        public ICommand SendCommand { get; }

        public HelpAndSupportIssue Issue
        {
            get => _issue;
            private set
            {
                if (_issue == value) return;
                _issue = value;
                RaisePropertyChanged();
                RaisePropertyChanged(nameof(PageTitle));
            }
        }

        public string PageTitle => Issue == HelpAndSupportIssue.SuggestChartChange
            ? AppResources.SuggestAChangeToThisChartText
            : AppResources.HelpAndSupportText;

        public string IssueText
        {
            get => _issueText;
            set
            {
                if (string.Equals(_issueText, value, StringComparison.Ordinal)) return;
                _issueText = value;
                RaisePropertyChanged();
            }
        }

        public string IssueValidationText
        {
            get => _issueValidationText;
            set
            {
                if (string.Equals(_issueValidationText, value, StringComparison.Ordinal)) return;
                _issueValidationText = value;
                RaisePropertyChanged();
            }
        }

        public override async Task InitializeAsync(Dictionary<string, string> args)
        {
            await base.InitializeAsync(args);

            IssueText = string.Empty;
            IssueValidationText = string.Empty;
            Issue = args != null && args.TryGetValue(nameof(Issue), out var issue) && System.Enum.TryParse(issue, out HelpAndSupportIssue parsed)
                ? parsed
                : default;
        }

        private async Task CloseAsync()
        {
            await FormsApp.Navigation.GoBackAsync();
        }

        private async Task SendAsync()
        {
            if (!App.Connectivity.IsConnected)
            {
                await App.UserNotifier.ShowOptionsDialogAsync(AppResources.InternetRequiredMessageText,
                    AppResources.OfflineSupportMessageText, "OK");
                return;
            }

            var validationResult = new HelpAndSupportViewModelValidator().Validate(this);
            IssueValidationText = validationResult.Errors.FirstOrDefault()?.ErrorMessage ?? string.Empty;
            if (!validationResult.IsValid) return;

            await RunIsBusyTaskAsync(async () =>
            {
                var description = IssueText;
                var chart = FormsApp.CurrentChart;
                if (Issue == HelpAndSupportIssue.SuggestChartChange && chart != null)
                {
                    description = $"{chart.Title} ({chart.ID})\n{description}";
                }

                var result = await _helpService.SendRequestAsync(new HelpRequest
                {
                    EmailAddress = CurrentAccount?.UserName,
                    DescriptionText = description
                });

                if (result.IsSuccess)
                {
                    await CloseAsync();
                    await App.UserNotifier.ShowNotificationDialogAsync(AppResources.HelpRequestConfirmationMessage, "res:checkmark.svg");
                }
                else
                {
                    await App.UserNotifier.ShowOptionsDialogAsync(result.Message, AppResources.HelpAndSupportText, "OK");
                }
            });
        }
    }
}
