/*
 * Translates raw MIDI bytes into navigation button names and broadcasts them as
 * NavigationDeviceActionMessage. Program changes become letters and note-ons become note names
 * with an octave; other messages are only logged, and active sensing is dropped. The status byte
 * is read at offset and the data byte right after it.
 */
using GalaSoft.MvvmLight.Ioc;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Messages;

namespace ChartBuilder.Core.Utility
{
    public class MidiMessageNotifier : IMidiMessageNotifier
    {
        /// <summary>
        /// Ordered so that index noteNumber % 12 gives the name directly, starting with G# at 0.
        /// </summary>
        private static readonly string[] Notes = { "G#","A","A#", "B", "C","C#", "D", "D#", "E", "F", "F#", "G", };
        public MidiMessageNotifier()
        {
           
        }
        public void ProcessMidiMessage(byte[] msg, int offset = 0)
        {
            var firstByte = msg[offset];

            var commandCodeValueByte = firstByte;
            // Channel messages carry the channel in the low nibble, which is masked off, so 0xC3
            // becomes 0xC0. Bytes whose high nibble is F keep all eight bits.
            if ((commandCodeValueByte & 0xF0) != 0xF0)
            {
                commandCodeValueByte = (byte) (commandCodeValueByte & 0xF0);
            }

            var commandCode = (MidiCommandCode)commandCodeValueByte;

            string broadCastButton = null;

            switch (commandCode)
            {
                case MidiCommandCode.ProgramChange:
                    var programChange = msg[1 + offset];
                    // Program numbers map to letters from 'A' upward, so program 2 broadcasts "C".
                    broadCastButton = ((char) ('A' + programChange)).ToString();

                    ChartBuilder.Core.App.Logger().Trace($"Received MIDI ProgramChange message, program number [{programChange}] - broadcast[{broadCastButton}]");

                    break;
                case MidiCommandCode.NoteOn:
                    var noteOn = msg[1 + offset];
                    broadCastButton = GetNoteName(noteOn);

                    ChartBuilder.Core.App.Logger().Trace($"Received MIDI NoteOn message, key number [{noteOn}] - broadcast[{broadCastButton}]");
                    break;
                case MidiCommandCode.ActiveSensing:
                    //ignore, we don't need active sensing messages and they take up all the log file space
                    break;
                default:
                    ChartBuilder.Core.App.Logger().Trace("Unhandled MIDI message [" + msg.ToString() + "] ");
                    break;
            }

            // Nothing is broadcast when no name was set, which covers active sensing and unhandled
            // codes.
            if (!string.IsNullOrEmpty(broadCastButton))
            {
                var navMessage = new NavigationDeviceActionMessage(NavigationDeviceType.Midi, broadCastButton);
                ChartBuilder.Core.App.Messenger.Send(navMessage);
            }
        }

        /// <summary>
        /// Uses integer division. For example, note 52 gives Notes[52 % 12] = Notes[4] = "C" and an
        /// octave of (52 + 8) / 12 = 5, so "C5".
        /// </summary>
        public string GetNoteName(int noteNumber)
        {
            //MIDI standard is Middle C should be C4 - so you gotta add/subtract with Midi noteNumber to get correct name
            return Notes[noteNumber% 12] + ((noteNumber + 8) / 12);
        }
    }
}
