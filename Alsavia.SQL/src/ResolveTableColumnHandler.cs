/*
 * Delegate type for handlers that take a sender and a ResolveTableColumnEventArgs.
 */
namespace Alsavia.SQL {
   public delegate void ResolveTableColumnHandler(object sender, ResolveTableColumnEventArgs e);
}
