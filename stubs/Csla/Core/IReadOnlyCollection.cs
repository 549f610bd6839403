// Stand-in for part of CSLA .NET (Csla.Core.IReadOnlyCollection), written from the use that
// OblaVo.ActiveObjects makes of it: a marker, no member is called.
namespace Csla.Core
{
    /// <summary>
    /// Marks a collection of read-only child objects.
    /// </summary>
    public interface IReadOnlyCollection
    { }
}
