/*
 * Base for a query made of an ordered array of clauses, which are written in array order. A query
 * built without a parent registers itself as the builder's root, and RootQuery walks parent links
 * up to that query. Results are fetched by running the generated SQL and copying rows into a
 * DataTable whose columns come from the select clause; SQL errors instead become rows of a
 * one-column table. UpdateWithClause gathers With items from the whole query and hands them to
 * SetWithItems.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Alsavia.SQL.Elements.Clauses;
using Alsavia.SQL.Elements.Terms;
#pragma warning disable 1591

namespace Alsavia.SQL.Elements.Terms
{
  public abstract class Query : Term
  {
    private readonly QueryBuilder mQueryBuilder;

    protected Query(QueryBuilder queryBuilder) : this(queryBuilder, null)
    {
    }

    protected Query(Query parentQuery) : this(parentQuery.QueryBuilder, parentQuery)
    {
    }

    protected Query(QueryBuilder queryBuilder, Query parentQuery)
    {
      ParentQuery = parentQuery;
      mQueryBuilder = queryBuilder;
      // Only the parentless path sets RootQuery, so a later parentless query on the same builder
      // replaces the earlier one.
      if (parentQuery == null)
        mQueryBuilder.RootQuery = this;
    }

    public ColumnTerm this[string columnPath]
    {
      get { return GetColumnTerm(columnPath); }
    }

    public abstract bool IsEmpty { get; }

    protected Clause[] Clauses { get; set; }

    public Query ParentQuery { get; private set; }

    public override QueryBuilder QueryBuilder
    {
      get { return mQueryBuilder; }
    }

    public Query RootQuery
    {
      // Recursive walk; for a query two levels down, it returns its grandparent.
      get { return ParentQuery == null ? this : ParentQuery.RootQuery; }
    }

    public abstract ColumnTerm GetColumnTerm(string columnPath, bool canJoin);

    private static void AddDataColumn(DataTable dataTable, string name, Type type)
    {
      var dataColumn = dataTable.Columns.Add(name);
      // A null type leaves the column at the DataTable default type, string.
      if (type != null)
        dataColumn.DataType = type;
    }

    public virtual void Clear()
    {
      foreach (var clause in Clauses)
        clause.Clear();
    }

    protected internal virtual Metadata.Table FindCommonTable(string tableKey)
    {
      // Searches only up the parent chain and returns null at the root, unless an override finds
      // the table first.
      return ParentQuery == null ? null : ParentQuery.FindCommonTable(tableKey);
    }

    public ColumnTerm GetColumnTerm(string columnPath)
    {
      return GetColumnTerm(columnPath, true);
    }

    public DataTable GetDataTable(string connectionString)
    {
      DataTable dataTable;
      using (SqlConnection connection = new SqlConnection(connectionString))
      {
        connection.Open();
        dataTable = GetDataTable(connection);
        connection.Close();
      }
      return dataTable;
    }

    public DataTable GetDataTable(SqlConnection sqlConnection)
    {
      DataTable dataTable = new DataTable();
      var rows = dataTable.Rows;

      // The command text is the whole query's SQL, built before the select clause is checked.
      SqlCommand sqlCommand = new SqlCommand(ToSQL(), sqlConnection){ CommandType = CommandType.Text, CommandTimeout = QueryBuilder.DefaultTimeout};
      var selectClause = GetSelectClause();
      // Without a select clause, the query is not run and an empty table is returned.
      if (selectClause == null)
        return dataTable;
      try
      {
        using (var reader = sqlCommand.ExecuteReader())
        {
          foreach (SelectItem selectItem in selectClause)
            AddDataColumn(dataTable, selectItem.ColumnAlias, selectItem.DataType);

          // The column count comes from the select clause, not the reader, so the reader must
          // return at least that many columns.
          var columnCount = selectClause.Count;
          // One buffer is reused for every row. Rows.Add copies its values into a new DataRow, so
          // overwriting the buffer on the next pass does not change rows already added.
          var row = new object[columnCount];
          if (reader != null)
            while (reader.Read())
            {
              for (int i = 0; i < columnCount; i++)
              {
                object o = reader.GetValue(i);
                // Strings over 65535 characters are cut to that length, and byte arrays are turned
                // into text by Utils.ByteArrayToHex.
                if (o is string && ((string)o).Length > 65535)
                  o = ((string)o).Substring(0, 65535);
                else if (o is byte[])
                  o = Utils.ByteArrayToHex((byte[]) o, 8);
                row[i] = o;
              }
              rows.Add(row);
            }
        }
      }
      catch (SqlException exception)
      {
        // Rows and columns already added are dropped, so the table holds only the error report:
        // one row per SqlError, then the stack trace. Exceptions other than SqlException
        // propagate.
        dataTable.Clear();
        dataTable.Columns.Clear();
        AddDataColumn(dataTable, "SQL Exception", typeof(string));

        foreach (SqlError error in exception.Errors)
          rows.Add(string.Format("Msg {0}, Level {1}, State {2}, Line {3}: {4}", error.Number, error.Class, error.State, error.LineNumber, error.Message));
        rows.Add(exception.StackTrace);
      }
      return dataTable;
    }

    protected virtual SelectClause GetSelectClause()
    {
      return null;
    }

    protected internal virtual void OnChange(Clause clause, Commands.Action action, object data, string description)
    {
      QueryBuilder.OnQueryChange(this, clause, action, data, description);
    }

    protected internal virtual Source OnGetSource(string tablePath)
    {
      return null;
    }

    protected internal virtual void SetWithItems(List<WithItem> withItems)
    {
    }

    internal void UpdateWithClause()
    {
      // Collects into a fresh list and then replaces the clause contents; the item order is fixed
      // by each override of GetWithItems.
      List<WithItem> withItems = new List<WithItem>();
      GetWithItems(withItems);
      SetWithItems(withItems);
    }

    protected override SqlBuilder Write(SqlBuilder s)
    {
      // Each clause decides in its own Write whether to emit anything, so empty clauses add no
      // text.
      foreach (var clause in Clauses)
        clause.WriteSQL(s);
      return s;
    }
  }
}
