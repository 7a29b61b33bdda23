/*
 * Carries the selected chart subset view model to receivers by reference.
 */
namespace ChartBuilder.Core.Messages
{
    using Interfaces;

    public class ChartSubsetItemSelectedMessage
    {
        public IChartSubsetViewModel ViewModel { get; }

        public ChartSubsetItemSelectedMessage(IChartSubsetViewModel viewModel)
        {
            ViewModel = viewModel;
        }
    }
}
