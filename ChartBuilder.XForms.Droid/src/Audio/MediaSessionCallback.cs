/*
 * Adapts media session transport callbacks, such as those from media buttons, to one delegate that
 * takes an AudioControlsEventType.
 */
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Resources;
using Android.Support.V4.Media.Session;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Droid.Audio
{
    public class MediaSessionCallback : MediaSessionCompat.Callback
    {
        private System.Action<AudioControlsEventType> _onControlEvent { get; set; }

        public MediaSessionCallback(System.Action<AudioControlsEventType> onControlEvent)
        {
            _onControlEvent = onControlEvent;
        }

        /// <summary>
        /// Each override calls the delegate first and then the base implementation, so the delegate
        /// must not be null.
        /// </summary>
        public override void OnPlay()
        {
            _onControlEvent(AudioControlsEventType.Play);

            base.OnPlay();
        }

        public override void OnPause()
        {
            _onControlEvent(AudioControlsEventType.Pause);

            base.OnPause();
        }

        public override void OnSkipToNext()
        {
            _onControlEvent(AudioControlsEventType.SkipToNext);

            base.OnSkipToNext();
        }

        public override void OnSkipToPrevious()
        {
            _onControlEvent(AudioControlsEventType.SkipToPrevious);

            base.OnSkipToPrevious();
        }
    }
}
