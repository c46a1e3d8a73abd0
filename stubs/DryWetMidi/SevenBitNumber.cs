// Replacement for the Melanchall.DryWetMidi library: a 7-bit value such as a velocity (0 to 127).
namespace Melanchall.DryWetMidi.Common
{
    public readonly struct SevenBitNumber
    {
        private readonly byte value;

        public SevenBitNumber(byte value)
        {
            this.value = value;
        }

        public static explicit operator byte(SevenBitNumber number)
        {
            return number.value;
        }
    }
}
