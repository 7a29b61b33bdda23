/*
 * Declares read-only sizes for an onboarding offer screen: logo, welcome and instruction labels, a
 * feature list with titles and separators, a limited offer, a sign-up button, and login, skip and
 * free-trial labels. LogoSize, LimitedOfferSize and SignUpButtonSize are Size values; every other
 * member is a float.
 */
namespace ChartBuilder.Core.Interfaces
{
	public interface IOnboardingOfferViewSettings
	{
		float TopPadding { get; }
		Size LogoSize { get; }
		float WelcomeLabelTopPadding { get; }
		float WelcomeLabelFontSize { get; }
		float InstructionLabelFontSize { get; }
		float FeaturesTitleLabelFontSize { get; }
		float FeatureTitleWidth { get; }
		float FeatureTitleTopPadding { get; }
		float FeatureLeadingPadding { get; }
		float FeatureSeparatorTopPadding { get; }
		float FeatureListFontSize { get; }
		float FeatureListTopPadding { get; }
		float LimitedOfferFontSize { get; }
		float LimitedOfferTopPadding { get; }
		Size LimitedOfferSize { get; }
		float SignUpButtonBottomPadding { get; }
		Size SignUpButtonSize { get; }
		float LoginLabelPadding { get; }
		float SkipForNowLabelPadding { get; }

		float StartFreeTrialLabelBottomPadding { get; }
	}
}
