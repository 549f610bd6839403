// Stand-in for part of CSLA .NET (Csla.Core.BusinessBase), written from the use that
// OblaVo.ActiveObjects makes of it: only the members it calls.
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Csla.Core
{
    /// <summary>
    /// Editable business object: tracks IsDirty and raises PropertyChanged for each change.
    /// </summary>
    [Serializable()]
    public abstract class BusinessBase : INotifyPropertyChanged
    {
        private bool mIsDirty;

        /// <summary>
        /// Not serialized, so bound views and parent lists do not travel with the object.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// True once any property has changed.
        /// </summary>
        public bool IsDirty
        {
            get { return mIsDirty; }
        }

        /// <summary>
        /// Called by a property setter: marks the object dirty, then reports the change.
        /// </summary>
        protected void PropertyHasChanged(string propertyName)
        {
            mIsDirty = true;
            OnPropertyChanged(propertyName);
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        [OnDeserialized()]
        private void OnDeserializedHandler(StreamingContext context)
        {
            OnDeserialized(context);
        }

        protected virtual void OnDeserialized(StreamingContext context)
        { }
    }
}
