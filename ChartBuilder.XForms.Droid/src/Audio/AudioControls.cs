/*
 * Publishes the player's state to Android's media session and a media-style notification, and
 * relays transport commands back to the app as AudioControlEvent. The two UpdateStatus overloads
 * differ only in where artwork comes from, and each hands UpdateMediaSession a pair of lambdas.
 * That method queues its work on the main thread, sets playback state and metadata, then rebuilds
 * the notification from the metadata the session now holds. Commands arrive through
 * MediaSessionCallback and through notification buttons, whose intents MediaPlaybackService turns
 * into OnAudioControlEvent calls. _songID and _artwork persist between updates so artwork is
 * decoded again only for a new song or a forced update.
 */
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Support.V4.Media.Session;
using ChartBuilder.Core.Services;
using GalaSoft.MvvmLight.Ioc;
using System;
using System.IO;
using Android.Support.V4.Media;
using ChartBuilder.Core.Resources;
using AndroidX.Core.App;
using AndroidX.Media.Session;
using AndroidApp = Android.App;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Droid.Audio
{
    public class AudioControls : IAudioControls
    {
        public event EventHandler<AudioControlsEvent> AudioControlEvent;

        private MediaSessionCompat _mediaSession { get; }
        private NotificationManagerCompat _notificationManagerCompat { get; }

        /// <summary>
        /// Song id and bitmap from the last update; together they let a later update for the same
        /// song reuse the decoded artwork.
        /// </summary>
        private int _songID { get; set; }
        private Bitmap _artwork { get; set; }

        public AudioControls()
        {
            _mediaSession = new MediaSessionCompat(AndroidApp.Application.Context, "AudioControls");
            _mediaSession.SetCallback(new MediaSessionCallback(OnAudioControlEvent));

            _notificationManagerCompat = NotificationManagerCompat.From(AndroidApp.Application.Context);
        }

        /// <summary>
        /// Artwork counts as present when the path is not blank, and the file is decoded only if
        /// UpdateMediaSession needs a new image.
        /// </summary>
        public void UpdateStatus(int songID, string artist, string title, bool isPlaying, 
            double durationSeconds, double elapsedSeconds, float playbackSpeed, string albumArtFilePath, bool forceImageUpdate)
        {
            UpdateMediaSession(songID, artist, title, isPlaying, durationSeconds, elapsedSeconds, forceImageUpdate, playbackSpeed,  
                hasValidArtwork: () => string.IsNullOrWhiteSpace(albumArtFilePath) == false,
                getImage: () => BitmapFactory.DecodeFile(albumArtFilePath));
        }

        /// <summary>
        /// The stream is read only when the queued main-thread work runs and needs a new image,
        /// which can be after this method has returned.
        /// </summary>
        public void UpdateStatus(int songID, string artist, string title, bool isPlaying, 
            double durationSeconds, double elapsedSeconds, float playbackSpeed, Stream albumArtStream, bool forceImageUpdate)
        {
            UpdateMediaSession(songID, artist, title, isPlaying, durationSeconds, elapsedSeconds, forceImageUpdate, playbackSpeed, 
                hasValidArtwork: () => albumArtStream != null,
                getImage: () => BitmapFactory.DecodeStream(albumArtStream));
        }

        /// <summary>
        /// Does nothing until the session has metadata, because BuildNotification returns null
        /// before then. Id 1 is shared with Reset, so each call replaces the one playback
        /// notification.
        /// </summary>
        public void UpdateNotification(bool isPlaying)
        {
            var notification = BuildNotification(isPlaying);

            if (notification != null)
            {
                const int NOTIFICATION_ID = 1;
                _notificationManagerCompat.Notify(NOTIFICATION_ID, notification);
            }
        }

        /// <summary>
        /// Keeps the position the session last reported and changes only the playing state and
        /// speed, then refreshes the notification's play or pause button.
        /// </summary>
        public void AudioFocusChanged(bool isPlaying, float playbackSpeed)
        {
            var stateBuilder = new PlaybackStateCompat.Builder()
                .SetState(isPlaying ? PlaybackStateCompat.StatePlaying : PlaybackStateCompat.StatePaused,
                    _mediaSession.Controller.PlaybackState.Position, playbackSpeed)
                .SetActions(PlaybackStateCompat.ActionPlay | PlaybackStateCompat.ActionPause
                | PlaybackStateCompat.ActionSkipToNext | PlaybackStateCompat.ActionSkipToPrevious);

            _mediaSession.SetPlaybackState(stateBuilder.Build());

            UpdateNotification(isPlaying);
        }

        /// <summary>
        /// Removes the notification posted under id 1 and leaves the media session as it is.
        /// </summary>
        public void Reset()
        {
            const int NOTIFICATION_ID = 1;
            _notificationManagerCompat.Cancel(NOTIFICATION_ID);
        }

        /// <summary>
        /// Shared entry point for the session callback and MediaPlaybackService.
        /// </summary>
        public void OnAudioControlEvent(AudioControlsEventType eventType)
        {
            AudioControlEvent?.Invoke(this, new AudioControlsEvent(eventType));
        }

        private void UpdateMediaSession(int songID, string artist, string title, bool isPlaying, 
            double durationSeconds, double elapsedSeconds, bool forceImageUpdate, float playbackSpeed, 
            Func<bool> hasValidArtwork, Func<Bitmap> getImage)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                _mediaSession.Active = true;

                // Elapsed time is scaled before truncation, so 12.7 s becomes 12700 ms.
                var stateBuilder = new PlaybackStateCompat.Builder()
                    .SetState(isPlaying ? PlaybackStateCompat.StatePlaying : PlaybackStateCompat.StatePaused, 
                            (long)(elapsedSeconds * 1000), playbackSpeed)
                    .SetActions(PlaybackStateCompat.ActionPlay | PlaybackStateCompat.ActionPause 
                    | PlaybackStateCompat.ActionSkipToNext | PlaybackStateCompat.ActionSkipToPrevious);

                _mediaSession.SetPlaybackState(stateBuilder.Build());

                // Duration is truncated to whole seconds before scaling, so 12.7 s is stored as
                // 12000 ms.
                var metaDataBuilder = new MediaMetadataCompat.Builder()
                    .PutString(MediaMetadata.MetadataKeyArtist, artist)
                    .PutString(MediaMetadata.MetadataKeyTitle, title)
                    .PutString(MediaMetadata.MetadataKeyDisplayTitle, title)
                    .PutLong(MediaMetadata.MetadataKeyDuration, (long)(durationSeconds) * 1000);

                // With no artwork, the cache is cleared and no bitmap is attached. The same song
                // without forceImageUpdate reuses the cached bitmap without decoding. Otherwise
                // the image is decoded, and a null result keeps the old cached bitmap without
                // attaching it.
                if (!hasValidArtwork())
                {
                    _artwork = null; // blank the image
                }
                else if (_songID == songID && forceImageUpdate == false)
                {
                    metaDataBuilder.PutBitmap(MediaMetadata.MetadataKeyAlbumArt, _artwork);
                }
                else
                {
                    var metadataImage = getImage();
                    if (metadataImage != null)
                    {
                        _artwork = metadataImage;
                        metaDataBuilder.PutBitmap(MediaMetadata.MetadataKeyAlbumArt, _artwork);
                    }
                }

                // Recorded after the artwork branch so that the comparison above sees the previous
                // song.
                _songID = songID;

                // Must come before UpdateNotification, which reads this metadata back through the
                // session controller.
                _mediaSession.SetMetadata(metaDataBuilder.Build());

                UpdateNotification(isPlaying);
            });
        }

        private NotificationCompat.Action GenerateAction(int icon, string title, string intentAction)
        {
            // Each button intent targets MediaPlaybackService. All buttons share request code 1,
            // and their differing intent actions keep the pending intents distinct.
            var intent = new Android.Content.Intent(AndroidApp.Application.Context, typeof(MediaPlaybackService));
            intent.SetAction(intentAction);


            const int REQUEST_CODE = 1;
            const int INTENT_FLAGS = (int)AndroidApp.PendingIntentFlags.Immutable;
            var pendingIntent = AndroidApp.PendingIntent.GetService(AndroidApp.Application.Context, REQUEST_CODE, intent, 
                (AndroidApp.PendingIntentFlags)INTENT_FLAGS);

            var action = new NotificationCompat.Action.Builder(icon, title, pendingIntent).Build();
            return action;
        }

        private Android.App.Notification BuildNotification(bool isPlaying)
        {
            // Null until UpdateMediaSession has set metadata.
            var description = _mediaSession.Controller?.Metadata?.Description;
            if (description == null)
                return null;

            const string CHANNEL_ID = "MediaControls";
            var notification = new NotificationCompat.Builder(AndroidApp.Application.Context, CHANNEL_ID);

            var activityIntent = new Android.Content.Intent(AndroidApp.Application.Context, typeof(MainActivity));
            const int REQUEST_CODE = 0;
            const int INTENT_FLAGS = (int)AndroidApp.PendingIntentFlags.Immutable;
            var pendingIntent = AndroidApp.PendingIntent.GetActivity(AndroidApp.Application.Context, REQUEST_CODE, activityIntent,
                (AndroidApp.PendingIntentFlags)INTENT_FLAGS);

            notification.SetContentTitle(description.Title)
                .SetContentText(description.Subtitle)
                .SetSubText(description.Description)
                .SetLargeIcon(description.IconBitmap)
                .SetContentIntent(pendingIntent)
                .SetVisibility(NotificationCompat.VisibilityPublic)
                .SetSmallIcon(Resource.Drawable.toolbar_logo_alsanex);

            // Buttons are added as previous, then play or pause, then next, which are indices 0, 1
            // and 2 in the compact view below.
            notification.AddAction(GenerateAction(Resource.Drawable.media3_icon_previous, AppResources.PreviousFullText, "action_previous"));

            if (isPlaying)
                notification.AddAction(GenerateAction(Resource.Drawable.media3_icon_pause, AppResources.PauseText, "action_pause"));
            else
                notification.AddAction(GenerateAction(Resource.Drawable.media3_icon_play, AppResources.PlayText, "action_play"));

            notification.AddAction(GenerateAction(Resource.Drawable.media3_icon_next, AppResources.NextText, "action_next"));

            // The session token ties this notification to the media session. The cancel button
            // sends a stop media-button intent rather than one built by GenerateAction.
            notification.SetStyle(new AndroidX.Media.App.NotificationCompat.MediaStyle().SetMediaSession(_mediaSession.SessionToken)
                .SetShowActionsInCompactView(0, 1, 2)
                .SetShowCancelButton(true)
                .SetCancelButtonIntent(MediaButtonReceiver.BuildMediaButtonPendingIntent(AndroidApp.Application.Context, PlaybackStateCompat.ActionStop)));

            return notification.Build();
        }
    }
}
