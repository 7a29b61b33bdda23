/*
 * Defines user roles with their numeric IDs, plus helpers that give localized role text and
 * convert a role ID.
 */
using ChartBuilder.Core.Resources;
using System;

namespace ChartBuilder.Core.Enum
{
    public enum UserRole
    {
        None = -1,
        OrganizationAdmin = 1,
        CampusAdmin = 2,
        TeamLeader = 4,
        TeamMember = 8,
        StaffMember = 16,
        Viewer = 32,
        Student = 64,
        instructor = 128
    }

    public static class UserRoleExtensions
    {

        /// <summary>
        /// Only the four admin and team roles have translations; None, StaffMember, Viewer, Student
        /// and instructor return null.
        /// </summary>
        public static string ToTranslatedText(this UserRole userRole)
        {
            string translation = null;

            switch (userRole)
            {
                case UserRole.OrganizationAdmin:
                    translation = AppResources.OrganizationAdminText;
                    break;
                case UserRole.CampusAdmin:
                    translation = AppResources.CampusAdminText;
                    break;
                case UserRole.TeamLeader:
                    translation = AppResources.TeamLeaderText;
                    break;
                case UserRole.TeamMember:
                    translation = AppResources.TeamMemberText;
                    break;
            }

            return translation;
        }

        public static UserRole FromRoleID(int roleID)
        {
            try
            {
                // Casting an int to an enum does not check the range, so an ID such as 3 yields a
                // UserRole with value 3 that matches no named member.
                return (UserRole)roleID;
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, $"Unable to cast {roleID} to user role");
                throw;
            }
        }
    }
}
