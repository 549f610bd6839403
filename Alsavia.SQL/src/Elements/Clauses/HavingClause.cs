/*
 * Supplies the HAVING keyword to SearchClause, which holds, records and writes the clause's single
 * condition.
 */
using Alsavia.SQL.Elements.Terms;

namespace Alsavia.SQL.Elements.Clauses
{
    /// <summary>
    /// Represents a HAVING clause.
    /// </summary>
    public class HavingClause : SearchClause
    {
        public HavingClause(Query query)
            : base(query)
        {
        }

        protected override string Keyword
        {
            get { return "HAVING"; }
        }
    }
}
