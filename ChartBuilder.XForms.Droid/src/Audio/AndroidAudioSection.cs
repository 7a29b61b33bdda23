/*
 * Maps a section of a track, given in milliseconds, onto a byte window of decoded audio, using a
 * bytes-per-millisecond rate and snapping each computed offset to a 4-byte frame from
 * AudioDecoder. The public constructor converts a section and clamps its end to the audio length.
 * ToPartialSection and SeekToPosition build narrower windows from an existing one through the
 * private constructor, which carries the same rate along.
 */
using ChartBuilder.Core.Domain;
using System;

namespace ChartBuilder.XForms.Droid.Audio
{
    public class AndroidAudioSection
    {
        private double _bytesPerMilli { get; }

        public AndroidAudioSection(AudioSection audioSection, double bytesPerMilli, int audioByteLength)
        {
            _bytesPerMilli = bytesPerMilli;

            ByteOffset = GetByteOffset(audioSection.StartMillis);

            var sectionEndOffset = GetByteOffset(audioSection.EndMillis);

            // A section that runs past the audio stops at its last byte, while MilliLength below
            // still uses the unclamped section times.
            sectionEndOffset = Math.Min(sectionEndOffset, audioByteLength);

            ByteLength = sectionEndOffset - ByteOffset;

            MilliLength = audioSection.EndMillis - audioSection.StartMillis;
        }

        private AndroidAudioSection(int byteOffset, int byteLength, double bytesPerMilli)
        {
            _bytesPerMilli = bytesPerMilli;

            ByteOffset = byteOffset;
            ByteLength = byteLength;

            // Derived from bytes and truncated: 1000 bytes at 176.4 bytes per millisecond gives 5.
            MilliLength = (long)(byteLength / bytesPerMilli);
        }

        public int ByteOffset { get; }
        public int ByteLength { get; }
        public long MilliLength { get; }

        public AndroidAudioSection ToPartialSection(int bytesAlreadyPlayed)
        {
            var nextOffset = ByteOffset + bytesAlreadyPlayed;
            var remainingByteLength = ByteLength - bytesAlreadyPlayed;

            return new AndroidAudioSection(nextOffset, remainingByteLength, _bytesPerMilli);
        }

        /// <summary>
        /// milliPosition is measured from this section's start, not from the start of the track.
        /// </summary>
        public AndroidAudioSection SeekToPosition(long milliPosition)
        {
            var seekBytePosition = GetBytePosition(milliPosition);

            var newOffset = ByteOffset + seekBytePosition;
            var newByteLength = ByteLength - seekBytePosition;

            return new AndroidAudioSection(newOffset, newByteLength, _bytesPerMilli);
        }

        private int GetByteOffset(long milliTime)
        {
            var maybeRegularByteOffset = (int)(milliTime * _bytesPerMilli);

            var finalOffset = RoundToAudioFrameStart(maybeRegularByteOffset);

            return finalOffset;
        }

        private int GetBytePosition(long milliPosition)
        {
            var maybeRegularPosition = (int)(milliPosition * _bytesPerMilli);

            var finalPosition = RoundToAudioFrameStart(maybeRegularPosition);

            return finalPosition;
        }

        private int RoundToAudioFrameStart(int bytePosition)
        {
            var remainder = bytePosition % AudioDecoder.FRAME_SIZE;

            // Remainder 3 rounds up by one byte, and 1 or 2 round down. At 176.4 bytes per
            // millisecond, 9 ms gives 1587 and becomes 1588, and 7 ms gives 1234 and becomes 1232.
            if (remainder == 3)
                bytePosition++;
            else
                bytePosition -= remainder;

            return bytePosition;
        }
    }
}
