// Stand-in for part of CSLA .NET (Csla.Core.IEditableCollection), written from the use that
// OblaVo.ActiveObjects makes of it: a marker, no member is called.
namespace Csla.Core
{
    /// <summary>
    /// Marks a collection of editable child objects.
    /// </summary>
    public interface IEditableCollection
    { }
}
