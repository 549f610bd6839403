// Stand-in for part of CSLA .NET (Csla.ReadOnlyListBase<T,C>), written from the use that
// OblaVo.ActiveObjects makes of it: only the members it calls.
using System;
using System.ComponentModel;

namespace Csla
{
    /// <summary>
    /// List of read-only child objects.
    /// </summary>
    [Serializable()]
    public abstract class ReadOnlyListBase<T, C> : BindingList<C>, Core.IReadOnlyCollection
        where T : ReadOnlyListBase<T, C>
    { }
}
