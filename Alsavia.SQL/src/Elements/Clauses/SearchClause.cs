using System.Collections.Generic;
using Alsavia.SQL.Elements.Terms;

namespace Alsavia.SQL.Elements.Clauses
{
    /// <summary>
    /// A clause holding one condition, as WHERE and HAVING do.
    /// </summary>
    public abstract class SearchClause : Clause
    {
        protected SearchClause(Query query)
            : base(query)
        {
        }

        /// <summary>
        /// Gets or sets the condition. Setting it records the condition it replaces, so the edit
        /// can be undone.
        /// </summary>
        public Term Condition
        {
            get { return (Term)Data; }
            set
            {
                Term oldCondition = Condition;
                Data = value;
                Changed(Commands.Action.EditCondition, oldCondition, "Edit Condition");
            }
        }

        protected internal override void GetWithItems(List<WithItem> withItems)
        {
            if (Condition != null)
                Condition.GetWithItems(withItems);
        }

        protected override SqlBuilder WriteData(SqlBuilder s)
        {
            return Condition.WriteSQL(s).Newline();
        }
    }
}
