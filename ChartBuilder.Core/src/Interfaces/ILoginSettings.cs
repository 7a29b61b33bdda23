/*
 * Declares read-only float sizes for a login screen, grouped as close and top paddings, input
 * fields and their labels, login text and button, help text, a create-account link, and bottom and
 * forgot-password paddings.
 */
namespace ChartBuilder.Core.Interfaces
{
	public interface ILoginSettings
	{
		float ClosePadding { get; }
		float TopPadding { get; }
		float MiddleSpacing { get; }

		float InputFontSize { get; }
		float InputLabelFontSize { get; }
		float InputLabelSpacing { get; }
		float InputSpacing { get; }
		float InputWidth { get; }
		float InputHeight { get; }
		float InputLeftInset { get; }

		float LoginTextFontSize { get; }
		float LoginButtonFontSize { get; }
		float LoginButtonWidth { get; }
		float LoginButtonHeight { get; }

		float HelpTextFontSize { get; }
		float HelpTextSpacing { get; }

		float CreateAccountLinkFontSize { get; }

		float BottomPadding { get; }

		float ForgotPasswordTopPadding { get; }

		/// <summary>
		/// A second top padding for the case where the keyboard is shown, kept next to TopPadding.
		/// </summary>
		float TopPaddingWithKeyboard { get; }
	}
}
