using System;

namespace OblaVo.ActiveObjects
{
    /// <summary>
    /// Indicates that forwarding will be enabled on events on the specified channel names. 
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class SubscribeAttribute : Attribute
    {
        /// <summary>
        /// Comma-delimited channel names, split and trimmed by
        /// ActiveEventHelper.SubscribeToChannels.
        /// </summary>
        protected string mChannels = string.Empty;

        /// <summary>
        /// Constructor for the SubscribeAttribute.
        /// </summary>
        /// <param name="channels">Comma delimited lists of channel names</param>
        public SubscribeAttribute(string channels)
        {
            // Each channel listed here is subscribed with the all-events marker, so no per-event
            // filter is possible from the attribute.
            mChannels = channels;
        }

        public string Channels
        {
            get { return mChannels; }
        }
    }
}
