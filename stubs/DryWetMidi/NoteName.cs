// Replacement for the Melanchall.DryWetMidi library: pitch class of a note.
namespace Melanchall.DryWetMidi.Interaction
{
    public enum NoteName
    {
        C,
        CSharp,
        D,
        DSharp,
        E,
        F,
        FSharp,
        G,
        GSharp,
        A,
        ASharp,
        B
    }
}
