/*
 * Async get and save pairs for the app theme, account settings per ContextType, and the selected
 * tab index as an int; each save takes the same type its get returns.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;
using ChartBuilder.Core.Enum;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public interface IAccountSettingsService
	{
		Task<ApplicationTheme> GetApplicationThemeAsync ();
		Task SaveApplicationThemeAsync (ApplicationTheme theme);
		Task<AccountSettings> GetSettingsAsync (ContextType context);
		Task SaveSettingsAsync (AccountSettings settings, ContextType context);
		Task SaveSelectedTabIndexAsync (int newValue);
		Task<int> GetSelectedTabIndexAsync ();
	}
}
