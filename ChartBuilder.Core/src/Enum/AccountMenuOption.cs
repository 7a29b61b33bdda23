/*
 * Account menu entries with explicit values zero to thirteen, so reordering members keeps each
 * option's number.
 */
namespace ChartBuilder.Core.Enum
{
    public enum AccountMenuOption
    {
        Login = 0,
        CreateAccount = 1,
        HelpAndSupport = 2,
        SwitchOrganizations = 3,
        Settings = 4,
        NavigationDevices = 5,
        Logout = 6,
        Subscriptions = 7,
        About = 8,
        AppThemeSettings = 9,
        PlaybackSync = 10,
        DemoMode = 11,
        UserGuide = 12,
        DeveloperTools = 13
    }
}
