/*
 * Reads and writes the user-context annotations preferences through the injected repository. A
 * read never fails outward: any exception is logged and, like a null result, replaced with the
 * default preferences. A save returns the repository task directly, so its failures reach the
 * caller.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain;
using System.Threading.Tasks;
using System;

namespace ChartBuilder.Core.Services
{
    public class AnnotationsPreferencesService : IAnnotationsPreferencesService
    {
        private readonly IAnnotationsPreferencesRepository _repository;

        public AnnotationsPreferencesService(IAnnotationsPreferencesRepository repository)
        {
            _repository = repository;
        }

        public async Task<AnnotationsPreferences> GetAsync()
        {
            AnnotationsPreferences preferences = null;

            try
            {
                preferences = await _repository.GetAsync(ContextType.User);
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, $"Exception occurred getting annotations preferences: [{ex.Message}]");
            }

            // Covers both a missing stored record and a read that threw, because preferences is
            // still null after the catch.
            if (preferences == null)
            {
                preferences = AnnotationsPreferences.Default();
            }

            return preferences;
        }

        public Task SaveAsync(AnnotationsPreferences preferences)
        {
            return _repository.SaveAsync(preferences, ContextType.User);
        }
    }
}
