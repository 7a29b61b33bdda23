/*
 * Reports a detected screen capture and which ScreenCaptureType it was.
 */
namespace ChartBuilder.Core.Messages
{
    public class ScreenCaptureDetectedMessage
    {
        public ScreenCaptureDetectedMessage(ScreenCaptureType captureType)
        {
            CaptureType = captureType;
        }

        public ScreenCaptureType CaptureType { get; }
    }
}
