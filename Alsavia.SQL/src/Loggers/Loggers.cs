/*
 * Three loggers that send each formatted message to Debug output, to an in-memory string
 * collection, or to Trace output.
 */
namespace Alsavia.SQL.Loggers {
	using System.Collections.Specialized;
	using System.Diagnostics;

	public class DebugLogger : Logger {

		protected override void AddMessage(string message) {
			Debug.WriteLine(message);
		}
	}

	public class StringsLogger : Logger {

		private StringCollection mStrings;

		/// <summary>
		/// The collection is created on first access, so a logger that never logs allocates none.
		/// </summary>
		protected StringCollection Strings {
			get {
				if (this.mStrings == null) {
					this.mStrings = new StringCollection();
				}
				return this.mStrings;
			}
		}

		protected override void AddMessage(string message) {
			this.Strings.Add(message);
		}
	}

	public class TraceLogger : Logger {

		protected override void AddMessage(string message) {
			Trace.WriteLine(message);
		}
	}
}
