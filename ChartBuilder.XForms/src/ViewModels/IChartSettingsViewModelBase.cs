/*
 * Base settings contract with two synchronous Initialize overloads, one taking a chart and one
 * taking a setlist song.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IChartSettingsViewModelBase : IViewModel
    {
        void Initialize(Chart chart);

        void Initialize(SetlistSong setlistSong);
    }
}
