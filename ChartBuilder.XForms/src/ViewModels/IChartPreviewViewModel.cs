/*
 * Extends the chart view model contract with the shown chart, its measured form, an active-page
 * toggle and asynchronous page layout bounded by a maximum height.
 */
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.Utility;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IChartPreviewViewModel : IChartViewModel
    {
        FormsMeasuredChart MeasuredChart { get; }

        Chart Chart { get; }

        void UpdateActiveChart(bool pageIsActive);

        Task SetChartPages(double maxHeight, bool measureChart = false, bool showProgress = false);
    }
}
