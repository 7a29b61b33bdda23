/*
 * Two async get and save pairs for ChartCustomizations: the current value and a default one.
 */
using ChartBuilder.Core.Domain;

using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public interface IChartCustomizationsService
	{
		Task<ChartCustomizations> GetAsync ();
		Task SaveAsync (ChartCustomizations customizations);
		Task<ChartCustomizations> GetDefaultAsync ();
		Task SaveDefaultAsync (ChartCustomizations customizations);
	}
}
