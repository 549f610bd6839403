namespace Alsavia.SQL.Commands {
   using System;

   
   /// <summary>Indicates the type of a command</summary>
   public enum Action {      
      /// <summary>
      /// The Begin and End values bracket a group of commands, so the group can be undone or redone
      /// as a single step.
      /// </summary>
      Begin = 0x0000, // start of a block of one or more actions
      End = 0x0001, // end of a block of one or more actions
      AddElement = 0x0002, // used for both addition and removal of elements
      RemoveElement = 0x0003, // used for both addition and removal of elements
      AddJoin = 0x0004, // used for both addition and removal of joins
      RemoveJoin = 0x0005, // used for both addition and removal of joins
      EditCondition = 0x0006,
   }
}
