// Stand-in for part of CSLA .NET (Csla.ReadOnlyBase<T>), written from the use that
// OblaVo.ActiveObjects makes of it: only the members it calls.
using System;
using System.Runtime.Serialization;

namespace Csla
{
    /// <summary>
    /// Read-only business object of type T.
    /// </summary>
    [Serializable()]
    public abstract class ReadOnlyBase<T>
        where T : ReadOnlyBase<T>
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
