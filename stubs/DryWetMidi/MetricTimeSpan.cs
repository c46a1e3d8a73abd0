// Replacement for the Melanchall.DryWetMidi library: a time span in seconds.
namespace Melanchall.DryWetMidi.Interaction
{
    public class MetricTimeSpan
    {
        internal MetricTimeSpan(double totalSeconds)
        {
            TotalSeconds = totalSeconds;
        }

        public double TotalSeconds { get; }
    }
}
