/*
 * Gets and saves AnnotationsPreferences asynchronously; GetAsync takes no key.
 */
using ChartBuilder.Core.Domain;

using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public interface IAnnotationsPreferencesService
	{
		Task<AnnotationsPreferences> GetAsync ();
		Task SaveAsync (AnnotationsPreferences preferences);
	}
}
