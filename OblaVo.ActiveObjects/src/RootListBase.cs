using System;
using Csla;

namespace OblaVo.ActiveObjects
{
    /// <summary>
    /// Editable root list of editable child objects, the base of ActiveRootListBase.
    /// </summary>
    /// <typeparam name="T">Type of concrete list deriving from this object.</typeparam>
    /// <typeparam name="C">Type of the child objects.</typeparam>
    [Serializable()]
    public abstract class RootListBase<T, C> : BusinessListBase<T, C>
        where T : RootListBase<T, C>
        where C : Csla.Core.BusinessBase
    {
    }
}
