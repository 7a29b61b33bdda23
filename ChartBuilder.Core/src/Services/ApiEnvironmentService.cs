/*
 * Chooses between the production and staging API base addresses and keeps that choice in device
 * preferences across restarts. The flag is static: the static constructor loads it once, with
 * production as the default, and every instance shares it.
 */
using Xamarin.Essentials;
using System;
using ChartBuilder.Core.API;

namespace ChartBuilder.Core.Services
{
    public class ApiEnvironmentService : IApiEnvironmentService
    {
        private const string BASE_URL = "https://api.chartservice.example";
        private const string BASE_URL_STAGING = "https://staging.api.chartservice.example";

        static bool _isProduction;
        public string BaseAddress => IsProduction ? BASE_URL : BASE_URL_STAGING;

        static ApiEnvironmentService() 
        {
            _isProduction = Preferences.Get("selectedEnvironment", true);
        }

        public event Action EnvironmentChanged;

        public void ChangeEnvironment(bool isProduction)
        {
            // Setting the current value again does nothing: there is no log entry, no stored write
            // and no event.
            if (_isProduction != isProduction)
            {
                App.Logger().Trace($"Switching to {(isProduction ? "Production" : "Staging")} environment");                
                _isProduction = isProduction;
                Preferences.Set("selectedEnvironment", _isProduction);
                EnvironmentChanged?.Invoke();
            }
        }

        public bool IsProduction => _isProduction;
    }
}
