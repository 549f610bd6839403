/*
 * Formats a message with string.Format and passes the text to the subclass's AddMessage.
 */
namespace Alsavia.SQL.Loggers {
	public abstract class Logger {

		public virtual void Log(string format, params object[] args) {
			this.AddMessage(string.Format(format, args));
		}

		protected abstract void AddMessage(string message);
	}
}
