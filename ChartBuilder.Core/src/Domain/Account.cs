/*
 * Holds the signed-in user's identity, selected and available organizations, access flags, token
 * and subscription state. The constructor fills every property from its arguments, puts an empty
 * organization array in place of a null list, and picks a selection when none is passed and
 * exactly one organization is available. UserID, the names, AvatarUrl and DeviceIdentifier cannot
 * change after construction. Token, privileges, subscription and site ID change only through the
 * Update methods. The organization, access, country and flag properties have public setters.
 */
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Domain
{
    /// <summary>
    /// Account model
    /// </summary>
    public class Account
    {
        public Account(int userID, string userName, string firstName, string lastName, int userAccessID, int siteID, Organization organization, string avatarUrl, string token, string deviceIdentifier, int orgOwnerUserID, int countryID, bool isRestricted = false, Organization[] availableOrganizations = null, bool isIndividual = false, bool isAdmin = false, bool isInternalUser = false, UserRole userRole = UserRole.None, bool allowPinnedSetlist = false, ChartBuilderAppSubscriptionState subscriptionState = default)
        {
            UserID = userID;
            UserName = userName;
            FirstName = firstName;
            LastName = lastName;
            SiteID = siteID;
            UserAccessID = userAccessID;
            SelectedOrganization = organization;
            AvatarUrl = avatarUrl;
            Token = token;
            DeviceIdentifier = deviceIdentifier;
            // A null list becomes an empty array, so later code, including the check below, can
            // read Length without a null test.
            AvailableOrganizations = availableOrganizations ?? new Organization[0];
            IsIndividual = isIndividual;
            IsAdmin = isAdmin;
            IsInternalUser = isInternalUser;
            UserRole = userRole;
            OrgOwnerUserID = orgOwnerUserID;
            CountryID = countryID;
            IsRestricted = isRestricted;
            AllowPinnedSetlist = allowPinnedSetlist;

            // With a null organization and exactly one available, that one becomes
            // SelectedOrganization; with none or two or more available, the selection stays null.
            if (organization == null
                && AvailableOrganizations.Length == 1)
            {
                SelectedOrganization = AvailableOrganizations[0];
            }

            SubscriptionState = subscriptionState;
        }

        /// <summary>
        /// User ID for the logged in user account
        /// </summary>
        public int UserID { get; }

        /// <summary>
        /// UserName (i.e. email) for the logged in user account/organization
        /// </summary>
        public string UserName { get; }

        /// <summary>
        /// First name of the user
        /// </summary>
        public string FirstName { get; }

        /// <summary>
        /// Last name of the user
        /// </summary>
        public string LastName { get; }

        /// <summary>
        /// The site ID used for setlist backups/onboarding of users - the site is tied to the organization ID
        /// </summary>
        public int SiteID { get; private set; }

        /// <summary>
        /// User access ID for the organization that the account has selected
        /// </summary>
        public int UserAccessID { get; set; }

        public Organization SelectedOrganization { get; set; }

        public string AvatarUrl { get; }

        public string Token { get; private set; }

        public string DeviceIdentifier { get; }

        public Organization[] AvailableOrganizations { get; set; }

        public bool IsIndividual { get; private set; }

        public bool IsAdmin { get; private set; }

        public UserRole UserRole { get; private set; }

        public ChartBuilderAppSubscriptionState SubscriptionState { get; private set; }

        public int OrgOwnerUserID { get; set; }

        public int CountryID { get; set; }

        public bool IsRestricted { get; set; }
        
        public bool IsInternalUser { get; set; }

        public bool AllowPinnedSetlist { get; set; }

        /// <summary>
        /// Replaces the token and leaves every other property untouched; the trace entry does not
        /// include the token's value.
        /// </summary>
        public void UpdateToken(string token)
        {
            App.Logger().Trace("Updating token");

            Token = token;
        }

        /// <summary>
        /// Changes only IsAdmin and UserRole; UpdateInfo sets these same two together with the
        /// country, restriction and internal-user flags.
        /// </summary>
        public void UpdatePrivileges(bool isAdmin, UserRole userRole)
        {
            IsAdmin = isAdmin;
            UserRole = userRole;
        }

        public void UpdateSubscription(ChartBuilderAppSubscriptionState subscriptionState)
        {
            SubscriptionState = subscriptionState;
        }

        public void UpdateInfo(int countryID, bool isAdmin, bool isRestricted, UserRole userRole, bool isInternalUser)
        {
            CountryID = countryID;
            IsAdmin = isAdmin;
            IsRestricted = isRestricted;
            UserRole = userRole;
            IsInternalUser = isInternalUser;
        }

        /// <summary>
        /// This is the only way to change SiteID after construction, since its setter is private.
        /// </summary>
        public void UpdateSiteID(int siteID)
        {
            SiteID = siteID;
        }
    }
}
