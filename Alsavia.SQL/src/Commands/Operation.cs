namespace Alsavia.SQL.Commands {
   /// <summary>Indicates the operation to be performed by the command stack</summary>
   public enum Operation {
      /// <summary>
      /// Names the change applied to the command stack that is reported to handlers.
      /// </summary>
      Add,
      Undo,
      Redo,
      Clear,
   }
}
