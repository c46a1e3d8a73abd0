// Replacement for the Melanchall.DryWetMidi library: namespaces the game only names in using lines.
// A namespace with no type in it is not written into the assembly, so each holds one internal marker.
namespace Melanchall.DryWetMidi.Multimedia
{
    internal static class NamespaceMarker
    {
    }
}

namespace Melanchall.DryWetMidi.Composing
{
    internal static class NamespaceMarker
    {
    }
}

namespace Melanchall.DryWetMidi.Standards
{
    internal static class NamespaceMarker
    {
    }
}
