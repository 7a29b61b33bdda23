/*
 * Refreshes the account and returns a bool, and refreshes again when given the latest UserRole.
 */
using ChartBuilder.Core.Enum;

using System.Net.Http;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public interface IAccountRefreshService
	{
		Task<bool> RefreshAsync ();
		Task RefreshOnRoleChangeAsync (UserRole latestUserRole);
	}
}
