/*
 * Two page moves with no explicit values, so PreviousChart is 0 and NextChart is 1.
 */
namespace ChartBuilder.Core.Messages
{
	public enum SetListPageAction
	{
		PreviousChart,
		NextChart
	}
}
