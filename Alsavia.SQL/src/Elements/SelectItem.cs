/*
 * Pairs one term with a column alias inside a SelectClause and writes it as one entry of the
 * select list. The query and query builder are reached through the owning clause, so the clause
 * passed in must not be null. A missing alias is filled lazily from the builder's counter the
 * first time it is read.
 */
using System;
using System.Collections.Generic;
using Alsavia.SQL.Elements.Clauses;
using Alsavia.SQL.Elements.Terms;

namespace Alsavia.SQL.Elements
{
    public class SelectItem : Element
    {
        public SelectItem(SelectClause selectClause, Term term): this(selectClause, term, string.Empty)
        {
        }
        private string mColumnAlias = string.Empty;
        public SelectItem(SelectClause selectClause, Term term, string columnAlias)
        {
            this.SelectClause = selectClause;
            this.Term = term;
            this.ColumnAlias = columnAlias;
        }
        
        public string ColumnAlias
        {
            get
            {
                // With the default format C{0}, the first item read without an alias gets C1 and
                // keeps it; assigning an empty string again makes the next read draw a new number.
                if (this.mColumnAlias == string.Empty)
                {
                    this.mColumnAlias = this.QueryBuilder.NewColumnAlias;
                }

                return this.mColumnAlias;
            }
            set { this.mColumnAlias = value; }
        }
        public Type DataType
        {
            get
            {
                if (this.Term == null)
                {
                    // A null term has no type, and Write renders it as NULL.
                    return null;
                }

                return this.Term.DataType;
            }
        }
        public Query Query
        {
            get { return this.SelectClause.Query; }
        }
        public override QueryBuilder QueryBuilder
        {
            get { return this.Query.QueryBuilder; }
        }
        public SelectClause SelectClause { get; private set; }
        public Term Term { get; private set; }

		/// <summary>
		/// Only the term can contribute WITH items; a null term adds none.
		/// </summary>
		protected internal override void GetWithItems(List<WithItem> withItems)
		{
            if (this.Term != null)
            {
                this.Term.GetWithItems(withItems);
            }
		}

        protected override SqlBuilder Write(SqlBuilder s)
        {
            if (this.Term != null)
            {
                this.Term.WriteSQL(s);
            }
            else
            {
                s.Add(@"NULL");
            }
            
            // The alias always follows a space and goes through the dialect resource named
            // SelectItemFormat; reading ColumnAlias here is what generates an alias if none was
            // set.
            return s.Spc().AddRes(@"SelectItemFormat", this.ColumnAlias);
        }
    }
}
