/*
 * Central state shared by the elements of a query tree: table metadata, alias counters,
 * path-splitting rules and an undo/redo command stack. Elements draw fresh table, column and CTE
 * aliases from counters that only Reset rewinds. Query changes flow into OnQueryChange, which
 * refreshes the root query's WITH clause and then records a command that Undo and Redo replay.
 * Column paths are split into tail and head by a regex built from the current separator, and
 * unknown columns are reported through the ResolveTableColumn event.
 */
using System;
using System.Collections.Generic;
using Alsavia.SQL.Commands;
using Alsavia.SQL.Elements;
using Alsavia.SQL.Elements.Clauses;
using Alsavia.SQL.Elements.Terms;
using Alsavia.SQL.Metadata;
using System.Text.RegularExpressions;
using OblaVo.Utilities;
using Action = Alsavia.SQL.Commands.Action;

namespace Alsavia.SQL
{
	public class QueryBuilder
	{
		protected const char DefaultPathSeparator = '.';

		/// <summary>
		/// Alias counters start at zero and are pre-incremented, so the first alias of each kind is
		/// numbered 1.
		/// </summary>
		private int mNewColumnAlias;
		private int mNewCteAlias;
		private int mNewTableAlias;

		private string mColumnAliasFormat = "C{0}";
		private string mCteAliasFormat = "CTE{0}";
		private string PathPattern;
		private char mPathSeparator;
		private TableDictionary mTables;
		private SourceList mSources;
		private readonly CommandStack CommandStack = new CommandStack();

		/// <summary>
		/// Reentrancy guard for OnQueryChange.
		/// </summary>
		private bool Updating = false;
		
		public int DefaultTimeout = 6000;
		
		
		public QueryBuilder() : this(DefaultPathSeparator)
		{
		}

		public QueryBuilder(char pathSeparator)
		{
			// Assigning through the property is what builds PathPattern, since the field starts as
			// '\0' and so differs from an ordinary separator.
			this.PathSeparator = pathSeparator;
			this.TableAliasFormat = "N{0}";
		}

		public bool CanRedo
		{
			get { return this.CommandStack.CanRedo; }
		}

		public bool CanUndo
		{
			get { return this.CommandStack.CanUndo; }
		}

		public string ColumnAliasFormat
		{
			get { return this.mColumnAliasFormat; }
			set { this.mColumnAliasFormat = value; }
		}

		public string CteAliasFormat
		{
			get { return this.mCteAliasFormat; }
			set { this.mCteAliasFormat = value; }
		}

		public string NewColumnAlias
		{
			// Each read consumes a number: with format C{0}, two reads return C1 then C2.
			get { return string.Format(this.ColumnAliasFormat, ++this.mNewColumnAlias); }
		}
		public string NewCteAlias
		{
			get { return string.Format(this.CteAliasFormat, ++this.mNewCteAlias); }
		}

		public string NewTableAlias
		{
			get { return string.Format(this.TableAliasFormat, ++this.mNewTableAlias); }
		}

		public string NextCommand
		{
			get { return this.CommandStack.NextCommand; }
		}

		public string PreviousCommand
		{
			get { return this.CommandStack.PreviousCommand; }
		}

		public char PathSeparator
		{
			get { return this.mPathSeparator; }
			set
			{
				if (this.mPathSeparator != value)
				{
					this.mPathSeparator = value;
					// For '.' the pattern is ((?<tail>.*)\.)?(?<head>[^.]+): the greedy tail runs
					// up to the last separator and the head is what follows it.
					this.PathPattern = string.Format(@"((?<tail>.*)\{0})?(?<head>[^{0}]+)", value);
				}
			}
		}

		protected internal Query RootQuery { get; set; }

		public string TableAliasFormat { get; private set; }

		public virtual TableDictionary Tables
		{
			get
			{
				if (this.mTables == null)
				{
					this.mTables = new TableDictionary();
				}

				return this.mTables;
			}
			set
			{
				this.mTables = value;
			}
		}

		public Dictionary<int, DateTimeRange> PeriodRanges { get; set; }

		public SourceList Sources
		{
			get
			{
				if (this.mSources == null)
				{
					this.mSources = new SourceList(this);
				}

				return this.mSources;
			}
		}
		protected void AddCommand(Query query, Clause clause, Action action, object data, string description)
		{
			this.CommandStack.Add(new QueryCommand(query, clause, action, data, description));
		}

		public Table AddTable(string tableName, params string[] columnNames)
		{
			// Uses the table name as both the dictionary key and the TableName.
			return this.Tables.AddNewTable(tableName, tableName, columnNames);
		}

		/// <summary>
		/// Overridable hooks; the defaults report recursion as used, build a caption from table
		/// name and column name, and leave expressions unchanged.
		/// </summary>
		protected internal virtual bool ColumnUsesRecursion(ColumnTerm columnTerm)
		{
			return true;
		}
		
		protected internal virtual string GetCaption(ColumnTerm columnTerm)
		{
			return string.Format(@"{0} {1}", columnTerm.Table.TableName, columnTerm.ColumnName);
		}
		
		protected internal virtual Expression NormWithin(Expression expression)
		{
			return expression;
		}
		
		public string Head(string s)
		{
			string t;
			string h;
			
			Split(s, out t, out h);
			return h;
		}
		
		/// <summary>
		/// With s = "Customer.Name" this returns "Name" and leaves s as "Customer"; with s = "Name"
		/// it returns "Name" and leaves s empty.
		/// </summary>
		public string HeadTail(ref string s)
		{
			string t;
			string h;
			
			Split(s, out t, out h);
			s = t;
			return h;
		}

		/// <summary>
		/// Inverse of Split for a non-empty tail: MakePath("Order", "Customer") gives
		/// Order.Customer.
		/// </summary>
		public string MakePath(string tail, string head)
		{
			return string.Format(@"{0}{1}{2}", tail, this.PathSeparator, head);
		}

		protected internal virtual void OnQueryChange(Query query, Clause clause, Action action, object data, string description)
		{
			// A change raised while the WITH clause is refreshed below comes back here and is
			// dropped, so one outside change records a single command; the refresh runs before the
			// command is added.
			if (this.Updating)
			{
				return;
			}
			
			this.Updating = true;
			UpdateWithClause(query);
			this.AddCommand(query, clause, action, data, description);
			this.Updating = false;
		}

		protected internal virtual void OnResolveTableColumn(Table table, string columnKey)
		{
			// Without subscribers nothing happens, and the caller's lookup proceeds on the
			// unchanged table.
			if (this.ResolveTableColumn != null)
			{
				this.ResolveTableColumn(this, new ResolveTableColumnEventArgs(table, columnKey));
			}
		}

		public void Redo()
		{
			this.CommandStack.Redo();
		}

		public void RemoveTable(string tableKey)
		{
			this.Tables.Remove(tableKey);
		}

		public void Reset()
		{
			this.CommandStack.Clear();
			// Rewinds all three alias counters together with the undo history, so aliases restart
			// at 1.
			this.mNewTableAlias = this.mNewColumnAlias = this.mNewCteAlias = 0;
		}

		protected internal void Split(string s, out string tail, out string head)
		{
			Match match = Regex.Match(s, this.PathPattern);
			// An unmatched tail group yields an empty string, which is how a path without a
			// separator gets an empty tail.
			tail = match.Result("${tail}");
			head = match.Result("${head}");
		}
		
		protected internal string Tail(string s)
		{
			string t;
			string h;
			
			Split(s, out t, out h);
			return t;
		}
		
		public void Undo()
		{
			this.CommandStack.Undo();
		}

		static private void UpdateWithClause(Query query)
		{
			// Refreshes from the root, because common tables are looked up on the root query's
			// WITH clause.
			query.RootQuery.UpdateWithClause();
		}

		protected internal virtual void WriteExpressionTerm(SqlBuilder s, Expression expression, Term term)
		{
			Expression.WriteTerm(s, term, expression);
		}

		public event ResolveTableColumnHandler ResolveTableColumn;
		public event CommandStackEventHandler Update
		{
			// Subscribers attach directly to the command stack's event.
			add { this.CommandStack.Update += value; }
			remove { this.CommandStack.Update -= value; }
		}

	}

	/// <summary>
	/// Carries the table and the key that was not found among its columns.
	/// </summary>
	public class ResolveTableColumnEventArgs : EventArgs
	{
		public ResolveTableColumnEventArgs(Table table, string columnKey)
		{
			this.Table = table;
			this.ColumnKey = columnKey;
		}
		public string ColumnKey { get; private set; }
		public Table Table { get; private set; }
	}
}
