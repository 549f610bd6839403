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
        /// <summary>
        /// True while any child is dirty; the stand-in keeps no list of deleted children.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                foreach (C child in this)
                    if (child.IsDirty)
                        return true;

                return false;
            }
        }

        [OnDeserialized()]
        private void OnDeserializedHandler(StreamingContext context)
        {
            // Children come back without the list's PropertyChanged handler; putting each one back
            // in its place hooks it again, with no ListChanged raised.
            bool raise = RaiseListChangedEvents;
            RaiseListChangedEvents = false;

            for (int i = 0; i < Count; i++)
                base.SetItem(i, this[i]);

            RaiseListChangedEvents = raise;

            OnDeserialized(context);
        }

        protected virtual void OnDeserialized(StreamingContext context)
        { }
    }
}
