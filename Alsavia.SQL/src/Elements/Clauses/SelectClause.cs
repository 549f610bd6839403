/*
 * Holds the ordered select items of a query and renders them after the SELECT keyword and its
 * selectivity. Items arrive through Add for bare terms, AddAs for a term with a chosen alias, or
 * AddPath for a column path that the owning query resolves and that may be wrapped in an
 * aggregate. All three end in AddSelectItem, which appends to the inherited List. Only Add
 * brackets its work between BeginUpdate and EndUpdate with a short description.
 */
using System.Collections.Generic;
using System.Text;
using Alsavia.SQL.Elements.Terms;

namespace Alsavia.SQL.Elements.Clauses
{
    //  As the name suggests, a SelectClause is a ListClause object which corresponds to
    //  the SELECT clause in SQLs SELECT queries.
    public class SelectClause : ListClause
    {
        public SelectClause(Query query) : base(query)
        {
        }

        /// <summary>
        /// Indexes the inherited List by position and casts each entry back to SelectItem.
        /// </summary>
        public SelectItem this[int index]
        {
            get
            {
                return (SelectItem)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        /// <summary>
        /// True when at least one item's own term is an Aggregate, returning at the first hit; a
        /// term that only contains an aggregate deeper inside does not count.
        /// </summary>
        public bool HasAggregates
        {
            get
            {
                foreach (SelectItem selectItem in List)
                {
                    if (selectItem.Term is Aggregate)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        protected override string Keyword
        {
            // The selectivity is formatted by its enum name, so with ALL, as SelectQuery.Clear
            // sets it, the keyword reads SELECT ALL.
            get { return string.Format(@"SELECT {0}", this.Selectivity); }
        }
        
        public Selectivity Selectivity { get; set; }
        
        public void Add(params Term[] terms)
        {
            // For terms a, b and c the description is "Add 'a', ..."; a single term gives "Add
            // 'a'", and no terms gives just "Add".
            StringBuilder description = new StringBuilder("Add");
            int n = terms.Length;

            if (n > 0)
            {
                description.AppendFormat(@" '{0}'", terms[0]);

                if (n > 1)
                {
                    description.AppendFormat(@", ...");
                }
            }

            this.BeginUpdate(description.ToString());

            foreach (Term term in terms)
            {
                this.AddSelectItem(new SelectItem(this, term));
            }

            this.EndUpdate();
        }
        public SelectItem AddAs(Term term, string columnAlias)
        {
            var selectItem = new SelectItem(this, term, columnAlias);
            this.AddSelectItem(selectItem);
            
			return selectItem;
        }
        protected internal override void AddPath(AggregateFunction aggregateFunction, string path)
        {
            // The path is resolved through the owning query's indexer before any aggregate is
            // applied.
            Term term = this.Query[path];

            // None leaves the column bare; any other function wraps it, e.g. a count over the
            // resolved column.
            if (aggregateFunction != AggregateFunction.None)
            {
                term = new Aggregate(aggregateFunction, term);
            }

            this.AddSelectItem(new SelectItem(this, term));
        }
        private void AddSelectItem(SelectItem selectItem)
        {
            this.List.Add(selectItem);
        }
	}
}
