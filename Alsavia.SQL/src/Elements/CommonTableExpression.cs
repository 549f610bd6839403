/*
 * WITH item that names a table and its columns and writes "name (col, ...)" followed by "AS
 * (term)". The table metadata is built from the given name and columns, and the item's With items
 * come from its term.
 */
using Alsavia.SQL.Elements.Clauses;
using Alsavia.SQL.Elements.Terms;
#pragma warning disable 1591

namespace Alsavia.SQL.Elements
{
  public class CommonTableExpression : WithItem
  {
    /// <summary>
    /// Kept from the public constructor; null on the parameterless path, where the table's column
    /// keys are written instead.
    /// </summary>
    private string[] mColumnNames;

    protected CommonTableExpression() : base(false)
    {
    }

    public CommonTableExpression(bool isVirtual, Term term, string tableName, params string[] columnNames) : base(isVirtual)
    {
      Term = term;
      Table = new Metadata.Table(tableName, columnNames);
      mColumnNames = columnNames;
    }

    public Term Term { get; protected set; }

    public Metadata.Table Table { get; protected set; }

    protected internal override void GetWithItems(System.Collections.Generic.List<WithItem> withItems)
    {
      if (Term != null)
        Term.GetWithItems(withItems);
    }

    protected override SqlBuilder Write(SqlBuilder s)
    {
      s.Add("{0} ", Table.TableName);

      // With no columns, the parenthesized list is skipped and only the name comes before AS.
      if (Table.Columns.Count > 0)
      {
        s.Begin();
        bool first = true;
        // The names bind to the term's select list by position, so they keep the given order.
        foreach (string columnName in mColumnNames ?? Table.ColumnKeys)
        {
          if (first)
            first = false;
          else
            s.Add(", ");
          s.Add(columnName);
        }
        s.End().Newline();
      }

      if (Term != null)
        Term.WriteSQL(s.Add("AS ").Begin()).End();
      return s;
    }
  }
}
