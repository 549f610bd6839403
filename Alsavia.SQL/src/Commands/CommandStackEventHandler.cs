/*
 * Delegate type for handlers that take a sender and a CommandStackEventArgs.
 */
namespace Alsavia.SQL.Commands {
   public delegate void CommandStackEventHandler(object sender, CommandStackEventArgs e);
}
