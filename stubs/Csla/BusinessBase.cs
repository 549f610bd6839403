// Stand-in for part of CSLA .NET (Csla.BusinessBase<T>), written from the use that
// OblaVo.ActiveObjects makes of it: only the members it calls.
using System;

namespace Csla
{
    /// <summary>
    /// Editable business object of type T.
    /// </summary>
    [Serializable()]
    public abstract class BusinessBase<T> : Core.BusinessBase
        where T : BusinessBase<T>
    { }
}
