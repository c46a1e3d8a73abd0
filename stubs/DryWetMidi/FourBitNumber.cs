// Replacement for the Melanchall.DryWetMidi library: a 4-bit value such as a channel (0 to 15).
namespace Melanchall.DryWetMidi.Common
{
    public readonly struct FourBitNumber
    {
        private readonly byte value;

        public FourBitNumber(byte value)
        {
            this.value = value;
        }

        public static explicit operator byte(FourBitNumber number)
        {
            return number.value;
        }
    }
}
