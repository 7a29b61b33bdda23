/*
 * Kinds of screen capture, with Unknown as 0, the default value.
 */
namespace ChartBuilder.Core.Messages
{
	public enum ScreenCaptureType
	{
		Unknown = 0,
		Screenshot = 1,
		ScreenRecording = 2
	}
}
