/*
 * AudioControlsEventType lists play, pause, next and previous; AudioControlEvent hands an
 * AudioControlsEvent to subscribers. The two UpdateStatus overloads differ only in taking album
 * art as a file path or a Stream, with forceImageUpdate false by default.
 */
using System;
using System.IO;

namespace ChartBuilder.Core.Services
{
	public enum AudioControlsEventType
	{
		Play,
		Pause,
		NextSong,
		PreviousSong
	}

	public interface IAudioControls
	{
		event EventHandler<AudioControlsEvent> AudioControlEvent;

		void UpdateStatus (int songID, string artist, string title, bool isPlaying, double durationSeconds, double elapsedSeconds, float playbackSpeed, string albumArtFilePath, bool forceImageUpdate = false);
		void UpdateStatus (int songID, string artist, string title, bool isPlaying, double durationSeconds, double elapsedSeconds, float playbackSpeed, Stream albumArtStream, bool forceImageUpdate = false);

		void Reset ();
	}
}
