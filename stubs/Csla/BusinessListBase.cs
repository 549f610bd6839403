// Stand-in for part of CSLA .NET (Csla.BusinessListBase<T,C>), written from the use that
// OblaVo.ActiveObjects makes of it: only the members it calls.
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Csla
{
    /// <summary>
    /// Editable list of child objects; a child's PropertyChanged is raised as ItemChanged.
    /// </summary>
    [Serializable()]
    public abstract class BusinessListBase<T, C> : BindingList<C>, Core.IEditableCollection
        where T : BusinessListBase<T, C>
        where C : Core.BusinessBase
    {
        [OnDeserialized()]
        private void OnDeserializedHandler(StreamingContext context)
        {
            OnDeserialized(context);
        }

        protected virtual void OnDeserialized(StreamingContext context)
        { }
    }
}
