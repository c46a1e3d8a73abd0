// Replacement for the Melanchall.DryWetMidi library: converts a tick time through a tempo map.
namespace Melanchall.DryWetMidi.Interaction
{
    public static class TimeConverter
    {
        // Only MetricTimeSpan is supported; the time counts from the start of the file.
        public static TTimeSpan ConvertTo<TTimeSpan>(long time, TempoMap tempoMap)
        {
            return (TTimeSpan)(object)new MetricTimeSpan(tempoMap.ToSeconds(time));
        }
    }
}
