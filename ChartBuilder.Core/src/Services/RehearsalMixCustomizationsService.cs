/*
 * Loads and stores rehearsal mix customizations at two levels, a user copy and an application-wide
 * default. GetAsync prefers the user copy and falls back to the default, while GetDefaultAsync
 * creates the built-in default and saves it the first time none is stored, so later calls read it
 * from the repository.
 */
using ChartBuilder.Core.Data;
using ChartBuilder.Core.Domain.RehearsalMix;
using ChartBuilder.Core.Enum;
using System;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public class RehearsalMixCustomizationsService : IRehearsalMixCustomizationsService
	{
		private readonly IRehearsalMixCustomizationsRepository _repository;

		public RehearsalMixCustomizationsService(IRehearsalMixCustomizationsRepository repository)
		{
			_repository = repository;
		}

		/// <summary>
		/// Repository errors on the user read are logged and treated as no user copy; errors on the
		/// default path are not caught and reach the caller.
		/// </summary>
		public async Task<RehearsalMixCustomizations> GetAsync()
		{
			RehearsalMixCustomizations rehearsalMixCustomization = null;

			try
			{
				rehearsalMixCustomization = await _repository.GetAsync(ContextType.User);
			}
			catch (Exception ex)
			{
				App.Logger().Error(ex, $"Exception occurred getting chart customizations: [{ex.Message}]");
			}

			if (rehearsalMixCustomization == null)
			{
				rehearsalMixCustomization = await GetDefaultAsync();
			}

			return rehearsalMixCustomization;
		}

		public async Task<RehearsalMixCustomizations> GetDefaultAsync()
		{
			var rehearsalMixCustomization = await _repository.GetAsync(ContextType.Application);

			if (rehearsalMixCustomization == null)
			{
				rehearsalMixCustomization = RehearsalMixCustomizations.Default();

				await SaveDefaultAsync(rehearsalMixCustomization);
			}

			return rehearsalMixCustomization;
		}

		public async Task SaveAsync(RehearsalMixCustomizations rehearsalMixCustomization)
		{
			await _repository.SaveAsync(rehearsalMixCustomization, ContextType.User);
		}

		public async Task SaveDefaultAsync(RehearsalMixCustomizations rehearsalMixCustomization)
		{
			await _repository.SaveAsync(rehearsalMixCustomization, ContextType.Application);
		}
	}
}
