using System;
using System.Threading.Tasks;
using System.Windows.Input;

using static ChartBuilder.Core.Constants;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Utility;

using GalaSoft.MvvmLight.Command;

namespace ChartBuilder.XForms.ViewModels
{
    public class AboutViewModel : FormsViewModel, IAboutViewModel
    {
        private readonly ISystemInfoProvider _systemInfoProvider;

        public AboutViewModel(ISystemInfoProvider systemInfoProvider)
        {
            _systemInfoProvider = systemInfoProvider;
            // RelayCommand takes a plain action, so each command returns as soon as its page
            // starts opening.
            OpenPrivacyPolicyCommand = new RelayCommand(async () => await OpenPrivacyPolicyAsync());
            OpenTermsOfUseCommand = new RelayCommand(async () => await OpenTermsOfUseAsync());
        }

        public ICommand OpenTermsOfUseCommand { get; }

        public ICommand OpenPrivacyPolicyCommand { get; }

        /// <summary>
        /// This is computed on every read, so the year comes from the device clock whenever the
        /// binding is evaluated.
        /// </summary>
        public string CopyrightText => string.Format(AppResources.CopyrightText, DateTime.Now.SafeToString("yyyy"));

        public string VersionText => string.Format(AppResources.VersionText,
                                                   _systemInfoProvider.DeviceInfo.ApplicationVersion,
                                                   _systemInfoProvider.TokenSystemInfo.Build);

        private async Task OpenTermsOfUseAsync()
        {
            var link = WebLinks.ResolveTermsWebLink(CurrentAccount);
            await OpenWebLinkAsync(link);
        }

        private async Task OpenPrivacyPolicyAsync()
        {
            var link = WebLinks.ResolvePrivacyWebLink(CurrentAccount);
            await OpenWebLinkAsync(link);
        }
    }
}
