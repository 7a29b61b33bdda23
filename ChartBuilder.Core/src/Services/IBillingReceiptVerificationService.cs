/*
 * Verifies purchases asynchronously with no parameters, returning a LogicResultBase.
 */
using ChartBuilder.Core.LogicResults;

using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public interface IBillingReceiptVerificationService
	{
		Task<LogicResultBase> VerifyPurchasesAsync ();
	}
}
