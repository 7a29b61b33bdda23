/*
 * Declares an audio player over AudioSection items: PrepareAsync takes a file, a sample rate and
 * sections, LoadFileAsync only a file and sample rate. SeekAsync addresses a long position within
 * a section by index, Looping is settable, and SectionLooped and PlaybackCompleted are events.
 */
using ChartBuilder.Core.Domain;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ChartBuilder.Core.Services
{
	public interface IAudioPlayer
	{
		Task PrepareAsync (string file, int sampleRate, IReadOnlyList<AudioSection> sections);
		Task LoadFileAsync (string file, int sampleRate);
		Task PlayAsync ();
		/// <summary>
		/// showAsPlaying defaults to false.
		/// </summary>
		Task PauseAsync (bool showAsPlaying = false);
		Task SeekAsync (int sectionIndex, long position);
		bool Looping { get; set; }
		long PlayheadPosition { get; }
		int CurrentSectionIndex { get; }
		bool IsPlaying { get; }
		void Reset ();
		void UpdateSections (IEnumerable<AudioSection> audioSections);
		/// <summary>
		/// Overload that also takes the index of the changed section and whether a section was
		/// added.
		/// </summary>
		void UpdateSections (IEnumerable<AudioSection> audioSections, int sectionUpdateIndex, bool wasSectionAdded);

		event Action SectionLooped;
		event Action PlaybackCompleted;
	}
}
