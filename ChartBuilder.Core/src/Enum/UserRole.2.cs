/*
 * Role within an organization, from none through the admins to team member.
 */
using System;

namespace ChartBuilder.Core.Enum
{
    public enum UserRole
    {
        None = 0,
        OrganizationAdmin = 1,
        CampusAdmin = 2,
        TeamLeader = 3,
        TeamMember = 4
    }
}
