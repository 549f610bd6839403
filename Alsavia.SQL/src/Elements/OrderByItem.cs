/*
 * Pairs a term with an ascending or descending order; Write renders the term's SQL, a space, then
 * the Order value's text.
 */
using Alsavia.SQL.Elements.Terms;

namespace Alsavia.SQL.Elements
{
    public class OrderByItem : Element
    {
        public OrderByItem(Term term)
            : this(term, Order.ASC)
        {
        }

        public OrderByItem(Term term, Order order)
        {
            Term = term;
            Order = order;
        }

        public Order Order { get; set; }

        /// <summary>
        /// QueryBuilder and Write both dereference Term, so Term must be non-null when either is
        /// used.
        /// </summary>
        public override QueryBuilder QueryBuilder
        {
            get { return Term.QueryBuilder; }
        }

        public Term Term { get; set; }

        protected override SqlBuilder Write(SqlBuilder s)
        {
            return Term.WriteSQL(s).Add(" {0}", Order);
        }
    }
}
