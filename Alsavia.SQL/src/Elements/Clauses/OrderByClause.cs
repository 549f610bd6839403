using System.Collections.Generic;
using Alsavia.SQL.Elements.Terms;

namespace Alsavia.SQL.Elements.Clauses
{
    /// <summary>
    /// Represents an ORDER BY clause.
    /// </summary>
    public class OrderByClause : ListClause
    {
        #region Constructors

        public OrderByClause(Query query)
            : base(query)
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the <see cref="OrderByItem"/> with the specified index.
        /// </summary>
        public OrderByItem this[int index]
        {
            get
            {
                return (OrderByItem) List[index];
            }
        }

        /// <summary>
        /// Gets the Keyword string "ORDER BY".
        /// </summary>
        protected override string Keyword
        {
            get { return "ORDER BY"; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds the specified <see cref="OrderByItem"/>.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Add(OrderByItem item)
        {
            List.Add(item);
        }

        /// <summary>
        /// Creates new <see cref="OrderByItem"/>s from the specified terms, each item using
        /// the ascending ordering and appends them to the receiver.
        /// </summary>
        /// <param name="terms">The terms.</param>
        public void Add(params Term[] terms)
        {
            foreach (Term term in terms)
            {
                Add(term, Order.ASC);
            }
        }

        /// <summary>
        /// Creates a new OrderByItem from the specified term, order specification, and appends it to the receiver.
        /// </summary>
        /// <param name="term">The term.</param>
        /// <param name="order">The order.</param>
        /// <returns></returns>
        public OrderByItem Add(Term term, Order order)
        {
            var aOrderByItem = new OrderByItem(term, order);
            List.Add(aOrderByItem);
            return aOrderByItem;
        }

        /// <summary>
        /// The aggregate function is ignored, and the path is added in ascending order.
        /// </summary>
        protected internal override void AddPath(AggregateFunction aggregateFunction, string path)
        {
            Add(Query[path]);
        }

        #endregion
    }
}
