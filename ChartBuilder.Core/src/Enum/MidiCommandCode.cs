/*
 * MIDI status bytes as a byte enum; channel commands 0x80–0xE0 keep the low nibble free for the
 * channel, and 0xF0 upward are system messages.
 */
using System;

namespace ChartBuilder.Core.Enum
{
   public enum MidiCommandCode : byte
    {
        NoteOff = 0x80,
        NoteOn = 0x90,
        KeyAfterTouch = 0xA0,
        ControlChange = 0xB0,
        ProgramChange = 0xC0,
        ChannelAfterTouch = 0xD0,
        PitchBendChange = 0xE0,
        SystemExclusive = 0xF0,
        Eox = 0xF7,
        TimingClock = 0xF8,
        StartSequence = 0xFA,
        ContinueSequence = 0xFB,
        StopSequence = 0xFC,
        ActiveSensing = 0xFE,
        Reset = 0xFF
    }
}
