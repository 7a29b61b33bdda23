/*
 * Async sign-in calls: authenticate with username and password, select an organization by ID or
 * create one, fetch organizations, register an account, and log out, with a separate device
 * log-out.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.LogicResults;

using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public interface IAuthenticationService
	{
		Task<AuthenticationResult> AuthenticateAsync (string username, string password);
		Task<OrganizationSelectionResult> SelectOrganizationAsync (int organizationID);
		Task<OrganizationSelectionResult> CreateOrganizationAsync ();
		Task GetOrganizationsAsync ();
		/// <summary>
		/// isIndividual is passed alongside an organization name.
		/// </summary>
		Task<AuthenticationResult> RegisterAccountAsync (string firstName, string lastName, string email, string username, string password, string organization, bool isIndividual);
		Task LogOutAsync ();
		Task LogOutDeviceAsync ();
	}
}
