// Replacement for the Melanchall.DryWetMidi library: a note read from a track, times in ticks.
using Melanchall.DryWetMidi.Common;
using NAudio.Midi;

namespace Melanchall.DryWetMidi.Interaction
{
    public class Note
    {
        internal Note(NoteOnEvent noteOn)
        {
            Time = noteOn.AbsoluteTime;
            Length = noteOn.OffEvent.AbsoluteTime - noteOn.AbsoluteTime;
            // NAudio numbers channels 1 to 16.
            Channel = new FourBitNumber((byte)(noteOn.Channel - 1));
            Velocity = new SevenBitNumber((byte)noteOn.Velocity);
            NoteName = (NoteName)(noteOn.NoteNumber % 12);
            Octave = noteOn.NoteNumber / 12 - 1;
        }

        public long Time { get; }

        public long Length { get; }

        public FourBitNumber Channel { get; }

        public SevenBitNumber Velocity { get; }

        public NoteName NoteName { get; }

        public int Octave { get; }
    }
}
