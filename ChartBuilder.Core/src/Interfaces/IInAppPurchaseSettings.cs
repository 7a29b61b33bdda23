/*
 * Read-only layout metrics for the in-app purchase screen: close button and top padding, title and
 * subtitle fonts, feature list fonts and paddings, the terms container and its text, subscription
 * buttons and views, and product name placement.
 */
namespace ChartBuilder.Core.Interfaces
{
    public interface IInAppPurchaseSettings
    {
        float ClosePadding { get; }
        float TopPadding { get; }
        float PageTitleFontSize { get; }
        float PageSubTitleWidth { get; }
        float RegisteredDesignFontSize { get; }
        float PageSubTitleFontSize { get; }
        float SubscriptionFeatureFontSize { get; }
        float SubscriptionFeatureDetailFontSize { get; }
        float TermsAndPrivacyLinkFontSize { get; }
        /// <summary>
        /// The SubscriptionTerms members size the terms container, its title and its body text.
        /// </summary>
        float SubscriptionTermsContainerHeight { get; }
        float SubscriptionTermsTitleTopPadding { get; }
        float SubscriptionTermsHorizontalPadding { get; }
        float SubscriptionTermsTitleFontSize { get; }
        float SubscriptionTermsFontSize { get; }
        float FirstSubscriptionTermTopPadding { get; }
        float SubscriptionButtonFontSize { get; }
        float SubscriptionButtonWidth { get; }
        float SubscriptionViewSpacing { get; }
        float SubscriptionButtonHeight { get; }
        float SubscriptionButtonBottomPadding { get; }
        /// <summary>
        /// These three members keep the spelling Subcription, so implementers and callers must
        /// match it exactly.
        /// </summary>
        float SubcriptionDoubleViewLeftPadding { get; }
        float SubcriptionViewTopPadding { get; }
        float SubcriptionViewHeight { get; }
        float SubscriptionViewWidth { get; }
        float SubscriptionTitleFontSize { get; }
        float SubscriptionTitleHeight { get; }
        /// <summary>
        /// Trial label, product name and subscription name font sizes and paddings.
        /// </summary>
        float StartTrialLabelFontSize { get; }
        float ProductNameTopPadding { get; }
        float ProductNameFontSize { get; }
        float SubscriptionNameFontSize { get; }
        float SubscriptionNameTopPadding { get; }
        float FeatureLabelDeviceEdgePadding { get; }
        float RightFeatureLabelLeadingPadding { get; }
    }
}
