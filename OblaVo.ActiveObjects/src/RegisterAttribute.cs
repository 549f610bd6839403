using System;

namespace OblaVo.ActiveObjects
{
	/// <summary>
	/// Attibute placed on an child ActiveBusinessBase or ActiveBusinessListBase or placed on the ActiveBusinessListBase 
	/// itself. Places registration between the parent and child to forward events for the event names specified.  This 
    /// attibute is required for events to propigate.
	/// 
	/// Add attribute to enable forwarding for the ImageArray, ImageCount, and ImageIndex events.  Subclasses do not need 
	/// this attirbute.  The attribute may appear on one or all classes in the hierchy.  There is one exception.  A 
	/// subclass cannot repeat an event name in the attirbute that is used in a base event name in the attirbute.  The 
	/// following example is incorrect and results in two events notifications if the Image object has an event called 
	/// ImageArray.
	/// 
	/// [Active.Register("ImageArray,ImageCount,ImageIndex")]
	/// public class Image : ActiveBusinessBase
	/// 
	/// [Active.Register("ImageArray,OtherEvent")]
	/// public class MemoryImage : Image
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public class RegisterAttribute : Attribute
	{
        /// <summary>
        /// Raw comma-delimited text; split on commas by ActiveEventHelper, and each entry may be
        /// "name" or "name:alias".
        /// </summary>
        protected string mEventNames = string.Empty;

		/// <summary>
		/// Constructor for the RegisterAttribute.
		/// </summary>
		/// <param name="eventNames">Comma delimited lists of event names</param>
		public RegisterAttribute(string eventNames)
		{
			// Stored untrimmed; ActiveEventHelper trims each entry before use, so spaces after
			// commas are harmless.
			mEventNames = eventNames;
		}

		/// <summary>
		/// An empty entry in this list registers the observer for every event instead of a single
		/// name.
		/// </summary>
		public string EventNames
		{
			get { return mEventNames; }
		}
	}

    /// <summary>
    /// Attibute placed on an child ActiveBusinessBase or ActiveBusinessListBase or placed on the ActiveBusinessListBase 
    /// itself. Places registration between the parent and child to forward events for the event names specified.  This 
    /// attibute is required for events to propigate.
    /// 
    /// Add attribute to enable forwarding for the ImageArray, ImageCount, and ImageIndex events.  Subclasses do not need 
    /// this attirbute.  The attribute may appear on one or all classes in the hierchy.  The class also call Notify to 
    /// forward the event because it implements this interface.  There is one exception.  A subclass cannot repeat an event 
    /// name in the attirbute that is used in a base event name in the attirbute.  The following example is incorrect and 
    /// results in two events notifications if the Image object has an event called ImageArray.
    /// 
    ///     [Active.RegisterNotify("ImageArray,ImageCount,ImageIndex")]
    ///     public class Image : ActiveBusinessBase
    /// 
    /// [Active.RegisterNotify("ImageArray,OtherEvent")]
    /// public class MemoryImage : Image
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class RegisterNotifyAttribute : RegisterAttribute
    {
        /// <summary>
        /// Creates an instance of the RegisterNotifyAttribute class.
        /// </summary>
        /// <param name="eventNames">Comma delimited lists of event names</param>
        public RegisterNotifyAttribute(string eventNames) : base(eventNames)
        { }
    }
}
