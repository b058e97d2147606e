// Stand-in for the TouchScript library: only the namespace that ModStubs/ModStub.cs names.
namespace TouchScript.Tags
{
    internal static class Namespace { }
}
