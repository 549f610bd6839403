using Alsavia.SQL.Elements.Terms;

namespace Alsavia.SQL.Elements.Clauses
{
    /// <summary>
    /// Represents a GROUP BY clause.
    /// </summary>
    public class GroupByClause : ListClause
    {
        public GroupByClause(Query query)
            : base(query)
        {
        }

        /// <summary>
        /// Gets the Keyword string "GROUP BY".
        /// </summary>
        protected override string Keyword
        {
            get { return "GROUP BY"; }
        }

        /// <summary>
        /// Appends the specified terms to the receiver.
        /// </summary>
        public void Add(params Term[] terms)
        {
            foreach (Term term in terms)
            {
                List.Add(term);
            }
        }

        /// <summary>
        /// The aggregate function is ignored, and the column of the path is grouped by.
        /// </summary>
        protected internal override void AddPath(AggregateFunction aggregateFunction, string path)
        {
            Add(Query[path]);
        }
    }
}
