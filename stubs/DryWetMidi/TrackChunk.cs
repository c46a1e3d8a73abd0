// Replacement for the Melanchall.DryWetMidi library: one track of a MIDI file and the notes in it.
using System.Collections.Generic;
using System.Linq;
using Melanchall.DryWetMidi.Interaction;
using NAudio.Midi;

namespace Melanchall.DryWetMidi.Core
{
    public class TrackChunk
    {
        internal TrackChunk(IList<MidiEvent> events)
        {
            Events = events;
        }

        internal IList<MidiEvent> Events { get; }

        // Each note-on paired with its note-off, in the order they start.
        public IEnumerable<Note> GetNotes()
        {
            return Events.OfType<NoteOnEvent>()
                .Where(e => !MidiEvent.IsNoteOff(e) && e.OffEvent != null)
                .Select(e => new Note(e))
                .ToList();
        }
    }
}
