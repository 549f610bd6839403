using System;
using System.Collections.Generic;
using System.Linq;
using Alsavia.SQL.Elements.Clauses;

namespace Alsavia.SQL.Elements
{
   /// <summary>Represents a collection of element offering minimal Undo-able Add / Remove methods.
   /// Undo-ability does not work without its ListClause parent.</summary>
   public class ElementList : List<Element>
   {
      private readonly ListClause ListClause;
      /// <summary>Make a new element collection.</summary>
      public ElementList(ListClause listClause) { ListClause = listClause; }
      /// <summary>Add an element to the collection.</summary>
      public new void Add(Element element)
      {
         // Each change is reported to the ListClause so it can be undone; while the stack replays,
         // that record is not added again.
         base.Add(element);
         ListClause.Changed(Commands.Action.AddElement, element, "Add Element");
      }
      /// <summary>Remove an element from the collection.</summary>
      public new void Remove(Element element)
      {
         base.Remove(element);
         ListClause.Changed(Commands.Action.RemoveElement, element, "Remove Element");
      }
   }
}
