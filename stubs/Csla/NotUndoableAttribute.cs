// Stand-in for part of CSLA .NET (Csla.NotUndoableAttribute), written from the use that
// OblaVo.ActiveObjects makes of it.
using System;

namespace Csla
{
    /// <summary>
    /// Marks a field that n-level undo leaves out of its snapshots.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NotUndoableAttribute : Attribute
    { }
}
