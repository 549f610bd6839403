using System;
using System.Collections.Generic;
using Alsavia.SQL.Elements;
using Alsavia.SQL.Elements.Clauses;
using Alsavia.SQL.Elements.Terms;

namespace Alsavia.SQL.Commands
{
    /// <summary>Represents an Undo / Redo Command in a Query.</summary>
    public class QueryCommand : Command
    {
        /// <summary>Makes an instance of QueryCommand, a Command for a Query.</summary>
        public QueryCommand(Query query, Clause clause, Action action, object data, string description)
            : base(query, action, data, description)
        {
            Clause = clause;
        }

        /// <summary>The target Clause of a Query on which this command is operating.</summary>
        public Clause Clause { get; private set; }

        /// <summary>
        /// Gets the data as a string, or empty string if Data is null.
        /// </summary>
        protected override string DataString { get { return Element == null ? string.Empty : Element.ToSQL(); } }

        /// <summary>
        /// Casts assume Data and Clause have the types the Action implies; a mismatch throws
        /// InvalidCastException.
        /// </summary>
        private Element Element { get { return (Element)Data; } }

        private ElementList ElementList { get { return ((ListClause)Clause).List; } }

        private FromClause FromClause { get { return (FromClause)Clause; } }

        private Relation LeftRelation { get { return Relation is Join ? ((Join)Relation).LeftRelation : null; } }

        private Relation Relation { get { return (Relation)Data; } }

        private SearchClause SearchClause { get { return (SearchClause)Clause; } }

        private Term Term { get { return (Term)Data; } }

        protected internal override void Redo()
        {
            switch (Action)
            {
                case Action.AddElement: AddElement(); break;
                case Action.RemoveElement: RemoveElement(); break;
                case Action.AddJoin: AddJoin(); break;
                case Action.RemoveJoin: RemoveJoin(); break;
                case Action.EditCondition: EditCondition(); break;
            }
        }

        protected internal override void Undo()
        {
            switch (Action)
            {
                case Action.AddElement: RemoveElement(); break;
                case Action.RemoveElement: AddElement(); break;
                case Action.AddJoin: RemoveJoin(); break;
                case Action.RemoveJoin: AddJoin(); break;
                case Action.EditCondition: EditCondition(); break;
            }
        }

        private void AddElement()
        {
            // A null clause marks a select query of a Union.
            if (Clause == null)
                ((Union)Context).SelectQueries.Add((SelectQuery)Element);
            else
                ElementList.Add(Element);
        }

        private void AddJoin()
        {
            // Joining replaces the left relation in the FROM list with the Join that wraps it.
            Relation left = LeftRelation;
            for (int i = 0; i < FromClause.Count; i++)
            {
                if (FromClause[i] == left)
                {
                    FromClause[i] = Relation;
                    break;
                }
            }
        }

        private void EditCondition()
        {
            Term oldCondition = SearchClause.Condition;
            // Swaps the conditions and keeps the displaced one, so the same method serves both
            // undo and redo.
            SearchClause.Condition = Term; Data = oldCondition;
        }

        private void RemoveElement()
        {
            if (Clause == null)
                ((Union)Context).SelectQueries.Remove((SelectQuery)Element);
            else
                ElementList.Remove(Element);
        }

        private void RemoveJoin()
        {
            int count = FromClause.Count;
            for (int i = 0; i < count; i++)
            {
                if (FromClause[i] == Relation)
                {
                    FromClause[i] = LeftRelation; // its ok for left relation to be null, since you can only add one root table at a time
                    break;
                }
            }
        }
    }
}
