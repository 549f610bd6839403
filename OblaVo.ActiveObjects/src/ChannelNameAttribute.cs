using System;

namespace OblaVo.ActiveObjects
{
    /// <summary>
    /// Attribute for ActiveReadOnlyBase or ActiveReadOnlyListBase where subclasses place a ChannelNameAttribute on the 
    /// class for the channel namespace.  All publications from this object will be sent to the specified namespace. For 
    /// example, all events from the ProductList object will be sent to the "Products" namespace when the class is defined 
    /// as follows.
    /// 
    /// [ActiveObjects.ChannelName("Products")]
    /// public class ProductList : ActiveObjectBase
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class ChannelNameAttribute : Attribute
    {
        /// <summary>
        /// Stays empty only if the constructor is given an empty string; the constructor always
        /// overwrites it.
        /// </summary>
        protected string mChannelName = string.Empty;

        public ChannelNameAttribute(string channelName)
        {
            mChannelName = channelName;
        }

        /// <summary>
        /// Read-only, so the channel namespace is fixed by the attribute argument on the class.
        /// </summary>
        public string ChannelName
        {
            get { return mChannelName; }
        }
    }
}
