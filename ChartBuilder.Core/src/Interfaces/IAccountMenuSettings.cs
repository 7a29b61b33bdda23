/*
 * Read-only layout metrics for the account menu: paddings, profile image diameter, margin, height,
 * version padding, and the subscription button's width, height and font size, all as floats.
 */
namespace ChartBuilder.Core.Interfaces
{
    public interface IAccountMenuSettings
    {
        float ProfileImageTopPadding { get; }
        float ProfileImageDiameter { get; }
        float AccountNameTopPadding { get; }
        float OrganizationTopPadding { get; }
        float LoggedInMenuTopPadding { get; }
        float Margin { get; }
        float Height { get; }
        float VersionBottomPadding { get; }
        float SubscriptionButtonHeight { get; }
        float SubscriptionButtonWidth { get; }
        float SubscriptionButtonFontSize { get; }
    }
}
