// Replacement for the Melanchall.DryWetMidi library: the tempo changes of a file, turning ticks into seconds.
using System.Collections.Generic;
using System.Linq;
using NAudio.Midi;

namespace Melanchall.DryWetMidi.Interaction
{
    public class TempoMap
    {
        private const int DefaultMicrosecondsPerQuarterNote = 500000;

        private readonly int ticksPerQuarterNote;
        private readonly List<TempoEvent> tempoChanges;

        internal TempoMap(int ticksPerQuarterNote, IEnumerable<TempoEvent> tempoEvents)
        {
            this.ticksPerQuarterNote = ticksPerQuarterNote;
            tempoChanges = tempoEvents.OrderBy(e => e.AbsoluteTime).ToList();
        }

        // 120 bpm until the first tempo change; each change holds until the next.
        internal double ToSeconds(long ticks)
        {
            double microseconds = 0;
            long time = 0;
            int tempo = DefaultMicrosecondsPerQuarterNote;
            foreach (var change in tempoChanges)
            {
                if (change.AbsoluteTime >= ticks)
                {
                    break;
                }

                microseconds += (double)(change.AbsoluteTime - time) * tempo;
                time = change.AbsoluteTime;
                tempo = change.MicrosecondsPerQuarterNote;
            }

            microseconds += (double)(ticks - time) * tempo;
            return microseconds / ticksPerQuarterNote / 1000000.0;
        }
    }
}
