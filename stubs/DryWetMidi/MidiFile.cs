// Replacement for the Melanchall.DryWetMidi library: a standard MIDI file, parsed by NAudio.Midi.
using System.Collections.Generic;
using System.Linq;
using Melanchall.DryWetMidi.Interaction;
using NAudio.Midi;

namespace Melanchall.DryWetMidi.Core
{
    public class MidiFile
    {
        private readonly int ticksPerQuarterNote;
        private readonly List<TrackChunk> trackChunks = new List<TrackChunk>();

        private MidiFile(NAudio.Midi.MidiFile file)
        {
            ticksPerQuarterNote = file.DeltaTicksPerQuarterNote;
            for (int i = 0; i < file.Tracks; i++)
            {
                trackChunks.Add(new TrackChunk(file.Events[i]));
            }
        }

        // Throws when the file is missing or is not a valid MIDI file.
        public static MidiFile Read(string filePath)
        {
            return new MidiFile(new NAudio.Midi.MidiFile(filePath, false));
        }

        public IEnumerable<TrackChunk> GetTrackChunks()
        {
            return trackChunks;
        }

        public TempoMap GetTempoMap()
        {
            var tempoEvents = trackChunks.SelectMany(chunk => chunk.Events).OfType<TempoEvent>();
            return new TempoMap(ticksPerQuarterNote, tempoEvents);
        }
    }
}
