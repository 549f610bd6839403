/*
 * Event payload with a name and an optional value, both set only by the constructors;
 * WeakEventManager uses the name to choose which handlers run.
 */
using System;

namespace OblaVo.Observer
{
	[Serializable]
	public class ObserverEventArgs : EventArgs
	{
		private object mValue;
		private string mName = string.Empty;

		public ObserverEventArgs(string name)
		{
			mName = name;
		}

		public ObserverEventArgs(string name, object value)
		{
			mName = name;
			mValue = value;
		}

		public string Name
		{
			get {return mName;}
		}

		public object Value
		{
			get	{return mValue;}
		}

		/// <summary>Return a representation of this Event Args as a string</summary>
		///
		public override string ToString()
		{
			// A null value prints as empty text for both value and type. For example, name "Saved"
			// with no value gives "Event name = Saved", a newline, then "Event value =  ()".
			return string.Format("Event name = {0}{1}Event value = {2} ({3})",
				mName,
				Environment.NewLine,
				mValue == null ? string.Empty : mValue.ToString(),
				mValue == null ? string.Empty : mValue.GetType().FullName);
		}
	}
}
