/*
 * Size and Thickness values for key buttons, accidental keys, key row margins and an add-song
 * button.
 */
namespace ChartBuilder.Core.Interfaces
{
	public interface ISelectKeySettings
	{
		Size KeySize { get; }
		Size KeyAccidentalSize { get; }
		Thickness KeyRowMargins { get; }
		Thickness AddSongButtonMargins { get; }
		Size AddSongButtonSize { get; }
	}
}
