using System;
using System.Collections.Generic;
using Alsavia.SQL.Elements.Clauses;
using Alsavia.SQL.Metadata;
using OblaVo.Utilities;

namespace Alsavia.SQL.Elements.Terms
{
	//  A SelectQuery is built when the context is known to refer to
	//  a Query consisting of a Select.
	public class SelectQuery : Query
	{
		//  A SELECT query is encoded internally as a Query object
		//  which contains a collection of Clauses, namely a
		//  WITH-, SELECT-, FROM-, WHERE-, GROUP-BY-, HAVING- and ORDER-BY
		//  Clause.
        public SelectQuery(QueryBuilder queryBuilder, Query parentQuery)
        : base(queryBuilder, parentQuery)
        {
            // The clause order is fixed; the typed properties below read these slots by index, so
            // inserting or reordering breaks them.
            this.Clauses = new Clause[] {
                new WithClause(this)
                , new SelectClause(this)
                , new FromClause(this)
                , new WhereClause(this)
                , new GroupByClause(this)
                , new HavingClause(this)
                , new OrderByClause(this)
            };
        }
        
        public SelectQuery(QueryBuilder queryBuilder) : this(queryBuilder, null)
        {
        }
		
		//  A subquery refers to its "parent" Query,
        //  so queries form a tree.
		public SelectQuery(Query parentQuery) : this(parentQuery.QueryBuilder, parentQuery)
		{
		}
        public WithClause WithClause
        {
            get
            {
                return this.Clauses[0] as Clauses.WithClause;
            }
        }

        public SelectClause SelectClause
        {
            get
            {
                return this.Clauses[1] as Clauses.SelectClause;
            }
        }

	    public FromClause FromClause
        {
            get
            {
                return this.Clauses[2] as Clauses.FromClause;
            }
        }

        public WhereClause WhereClause
        {
            get
            {
                return this.Clauses[3] as Clauses.WhereClause;
            }
        }
        public GroupByClause GroupByClause
        {
            get
            {
                return this.Clauses[4] as Clauses.GroupByClause;
            }
        }
        public HavingClause HavingClause
        {
            get
            {
                return this.Clauses[5] as Clauses.HavingClause;
            }
        }
        public OrderByClause OrderByClause
        {
            get
            {
                return this.Clauses[6] as Clauses.OrderByClause;
            }
        }

		public override DataKind DataKind
        {
            get
            {
                return DataKind.NONE;
            }
        }

        public Term Having
        {
            get
            {
                return this.HavingClause.Condition;
            }
            set
            {
                this.HavingClause.Condition = value;
            }
        }

		//  A SelectQuery is empty when its SELECT clause is empty:
		public override bool IsEmpty
		{
			get { return this.SelectClause.IsEmpty; }
		}
		public Selectivity Selectivity
		{
			get { return this.SelectClause.Selectivity; }
			set { this.SelectClause.Selectivity = value; }
		}

		public Term Where
        {
            get
            {
                return this.WhereClause.Condition;
            }
            set
            {
                this.WhereClause.Condition = value;
            }
        }
#region "AddNewSource"
		//  Adds a new Source to this SelectQuery.
		//  tablePath parameter is passed unevaluated to the FromClause:
		public Source AddNewSource(string tablePath)
		{
			return this.FromClause.AddNewSource(tablePath);
		}
		
#endregion
		
		public override void Clear()
		{
			base.Clear();
			// Clearing also restores ALL, so an earlier DISTINCT-style setting does not carry into
			// the rebuilt query.
			this.Selectivity = Selectivity.ALL;
		}
		protected internal override Table FindCommonTable(string tableKey)
		{
			// Common tables live only in the root query's WITH clause, so subqueries search there.
			var withClause = (this.RootQuery as SelectQuery)?.WithClause ?? (this.RootQuery as Union)?.WithClause;
			return withClause?.FindTable(tableKey);
		}
#region "GetColumnTerm"
		public override ColumnTerm GetColumnTerm(string columnPath, bool canJoin)
		{
			string columnKey;

			// Paths under ReferenceListItem keep everything after the prefix as one column key, so
			// a dotted remainder is not split into joins; ListTypeID and ParentID paths still
			// resolve normally.
			if (columnPath.StartsWith(@"ReferenceListItem.")
				&& !columnPath.StartsWith(@"ReferenceListItem.ListTypeID.")
				&& !columnPath.StartsWith(@"ReferenceListItem.ParentID."))
			{
				// 18 is the length of "ReferenceListItem.", so the key is the text after that
				// prefix.
				columnKey = columnPath.Substring(18);
				columnPath = @"ReferenceListItem";
			}
			else
			{
				// Otherwise the last segment is the column and the rest, now in columnPath, names
				// the source to find or join.
				columnKey = this.QueryBuilder.HeadTail(ref columnPath);
			}

			var source = this.FromClause.GetSource(columnPath, canJoin);
			return source[columnKey];
		}
#endregion
		protected override SelectClause GetSelectClause()
		{
			return this.SelectClause;
		}

		protected internal override void GetWithItems(List<WithItem> withItems)
		{
            foreach (var clause in this.Clauses)
            {
                clause.GetWithItems(withItems);
            }
		}

		public void GroupBy(params string[] columnPaths)
		{
			this.GroupByClause.AddPaths(columnPaths);
		}
		public void GroupBy(params Term[] terms)
		{
			this.GroupByClause.Add(terms);
		}
		protected internal override Source OnGetSource(string tablePath)
		{
			//  See if this query knows of a table by the tablePath:
			foreach (CommonTableExpression cte in this.WithClause.Recursions)
			{
				if (cte.Table.TableName == tablePath)
				{
					//  This query knows of a recursion by the tablePath, so create
					//  a source for it and return the source:
					return this.FromClause.AddNewSource(null, tablePath);
				}
			}
			
			//  This query doesn't recognize the table path:
			return null;
		}

        public void OrderBy(params string[] columnPaths)
        {
            this.OrderByClause.AddPaths(columnPaths);
        }

        public void OrderBy(params Term[] terms)
        {
            this.OrderByClause.Add(terms);
        }

        public void OrderBy(Term term, Order order)
        {
            this.OrderByClause.Add(term, order);
        }

        public void Select(params Term[] terms)
        {
            this.SelectClause.Add(terms);
        }

        public SelectItem SelectAs(Term term, string columnAlias)
        {
            return this.SelectClause.AddAs(term, columnAlias);
        }

        public void SelectPath(params string[] columnPaths)
        {
            this.SelectClause.AddPaths(columnPaths);
        }

        public void SelectPath(AggregateFunction aggregateFunction, params string[] columnPaths)
        {
            this.SelectClause.AddPaths(aggregateFunction, columnPaths);
        }

		protected internal override void SetWithItems(List<WithItem> withItems)
		{
			this.WithClause.SetWithItems(withItems);
		}
	}
}
