// Stand-in for part of CSLA .NET (the namespace Csla.Serialization), which OblaVo.ActiveObjects
// imports without using a type from it. It holds no SerializableAttribute, so [Serializable()]
// stays System's.
namespace Csla.Serialization
{
    internal static class Placeholder
    { }
}
