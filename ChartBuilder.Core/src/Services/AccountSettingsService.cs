/*
 * Reads and writes account settings for a given context through a repository. When nothing is
 * stored or the read throws, it returns a fresh settings object with the System theme instead. The
 * theme and tab-index helpers all use the Account context: each loads the whole settings object,
 * changes one property and saves the whole object back.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Enum;
using System;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
    public class AccountSettingsService : IAccountSettingsService
    {
        #region Fields

        private readonly IAccountSettingsRepository _accountSettingsRepository;

        #endregion Fields

        #region Constructors

        public AccountSettingsService(IAccountSettingsRepository accountSettingsRepository)
        {
            _accountSettingsRepository = accountSettingsRepository;
        }

        #endregion Constructors

        #region Methods
        #region IAccountSettingsService Members

        public async Task<AccountSettings> GetSettingsAsync(ContextType context)
        {
            AccountSettings settings = null;
            try
            {
                settings = await _accountSettingsRepository.GetAsync(context);

                // A missing record is not an error. Callers get a new object whose only explicitly
                // set property is the System theme.
                if (settings == null)
                {
                    settings = new AccountSettings
                    {
                        ApplicationTheme = ApplicationTheme.System
                    };
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so every caller receives a non-null
                // settings object and never sees the repository failure.
                App.Logger().Error(ex, "Exception occurred getting account settings.");
                settings = new AccountSettings
                {
                    ApplicationTheme = ApplicationTheme.System
                };
            }

            return settings;
        }

        public async Task<ApplicationTheme> GetApplicationThemeAsync()
        {
            var accountSettings = await GetSettingsAsync(ContextType.Account);

            return accountSettings.ApplicationTheme;
        }

        public Task SaveSettingsAsync(AccountSettings settings, ContextType context)
        {
            // Unlike reads, save failures are not caught here and reach the caller.
            return _accountSettingsRepository.SaveAsync(settings, context);
        }

        public async Task SaveApplicationThemeAsync(ApplicationTheme theme)
        {
            // If the read fell back to defaults, those defaults are what gets saved alongside the
            // new theme.
            var accountSettings = await GetSettingsAsync(ContextType.Account);
            accountSettings.ApplicationTheme = theme;
            await SaveSettingsAsync(accountSettings, ContextType.Account);
        }

        public async Task SaveSelectedTabIndexAsync(int index)
        {
            // Same read-modify-write as the theme setter, so the other stored settings are written
            // back unchanged.
            var accountSettings = await GetSettingsAsync(ContextType.Account);
            accountSettings.SelectedTabIndex = index;
            await SaveSettingsAsync(accountSettings, ContextType.Account);
        }
        public async Task<int> GetSelectedTabIndexAsync()
        {
            var accountSettings = await GetSettingsAsync(ContextType.Account);

            return accountSettings.SelectedTabIndex;
        }

        #endregion IAccountSettingsService Members
        #endregion Methods
    }
}
