/*
 * A started service that receives the intents sent by the playback notification's buttons and
 * forwards them to the shared AudioControls instance from the IoC container; it refuses binding.
 */
using Android.Content;
using Android.OS;
using ChartBuilder.Core.Services;
using GalaSoft.MvvmLight.Ioc;
using AndroidApp = Android.App;

namespace ChartBuilder.XForms.Droid.Audio
{
    [AndroidApp.Service]
    public class MediaPlaybackService : AndroidApp.Service
    {
        private AudioControls _audioControls { get; set; }

        public override void OnCreate()
        {
            base.OnCreate();

            // Casts to the concrete class, so the registered IAudioControls must be an
            // AudioControls.
            _audioControls = (AudioControls)SimpleIoc.Default.GetInstance<IAudioControls>();
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override AndroidApp.StartCommandResult OnStartCommand(Intent intent, AndroidApp.StartCommandFlags flags, int startId)
        {
            // Actions are handled before the base call; a null intent or an unknown action does
            // nothing.
            HandleIntent(intent);

            return base.OnStartCommand(intent, flags, startId);
        }

        private void HandleIntent(Intent intent)
        {
            switch (intent?.Action)
            {
                // Play and pause also redraw the notification so its middle button flips, while
                // the skip actions leave the notification untouched.
                case "action_play":
                    _audioControls.OnAudioControlEvent(AudioControlsEventType.Play);
                    _audioControls.UpdateNotification(true);
                    break;

                case "action_pause":
                    _audioControls.OnAudioControlEvent(AudioControlsEventType.Pause);
                    _audioControls.UpdateNotification(false);
                    break;

                case "action_next":
                    _audioControls.OnAudioControlEvent(AudioControlsEventType.SkipToNext);
                    break;

                case "action_previous":
                    _audioControls.OnAudioControlEvent(AudioControlsEventType.SkipToPrevious);
                    break;
            }
        }
    }
}
