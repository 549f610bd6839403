/*
 * Represents one table reference in a FROM list, with a lazily generated alias, and hands out
 * column terms bound to itself. Column lookup first lets the builder resolve a key the table does
 * not yet know, then builds a ColumnTerm from the column's database name. FindSource and Contains
 * let the relation tree locate a source by path or by identity.
 */
using System;
using System.Diagnostics.Contracts;
using Alsavia.SQL.Elements.Terms;
using Alsavia.SQL.Metadata;

namespace Alsavia.SQL.Elements
{
	//  A source is a table or cte expression as source to a select query
	public class Source : Relation
	{
		private string mTableAlias = string.Empty;

		public Source(SourceList sourceList, Table table, string tablePath)
		{
            Contract.Requires(sourceList != null);
            Contract.Requires(table != null);

			this.SourceList = sourceList;
            this.Table = table;
            this.TablePath = tablePath;
		}
        public ColumnTerm this[string propertyName]
        {
            get
            {
                // Raising the resolve event gives subscribers the chance to add the missing column
                // to the table before the lookup below.
                if (!this.Table.Columns.ContainsKey(propertyName))
                {
                     this.QueryBuilder.OnResolveTableColumn(this.Table, propertyName);
                }

                // The term carries the column's ColumnName, which can differ from the property
                // name used as the dictionary key.
                return new ColumnTerm(this, this.Table[propertyName].ColumnName);
            }
        }
        public override Source FirstSource
        {
            get { return this; }
        }
        public override QueryBuilder QueryBuilder
        {
            get
            {
				return this.SourceList.QueryBuilder;
            }
        }

        public SourceList SourceList { get; private set; }
        public string SourceTag { get; set; }
        public Table Table { get; private set; }

        public string TableAlias
        {
            get
            {
				// The first read takes the next name from the builder, e.g. N1 with the default
				// format, and keeps it for every later read.
				if (this.mTableAlias == string.Empty)
				{
					this.mTableAlias = this.QueryBuilder.NewTableAlias;
				}
				
				return this.mTableAlias;
            }
            set { this.mTableAlias = value; }
        }
        public string TableName
		{
			get { return this.Table.TableName; }
		}
		public string TablePath { get; private set; }

		protected internal override bool Contains(Source source)
		{
			return ReferenceEquals(this, source);
		}
		
		protected internal override Source FindSource(string tablePath)
		{
			// Matching is exact string equality on the path; any other path returns null.
			if (this.TablePath != tablePath)
			{
				return null;
			}

			return this;
		}
		
#region "Write"
		//  A Source translates to this SQL text:
		//      {TableName} {TableAlias}
		protected override SqlBuilder Write(SqlBuilder s)
		{
			// Each dot in the table name becomes a bracket boundary, so dbo.Orders with alias N1
			// is written as [dbo].[Orders] N1.
			return s.Add(@"[{0}] {1}", TableName.Replace(@".", @"].["), this.TableAlias);
		}
#endregion
	}
}
