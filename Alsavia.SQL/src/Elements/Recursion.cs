using System.Collections.Generic;
using Alsavia.SQL.Elements.Terms;
using OblaVo.Utilities;

#pragma warning disable 1591

namespace Alsavia.SQL.Elements
{
  /// <summary>
  /// A recursive CTE built from an expression whose first term is a column referencing a parent
  /// table through ParentID.
  /// </summary>
  public class Recursion : CommonTableExpression
  {
    private string mCteAlias = string.Empty;

    public Recursion(Expression expression)
    {
      Terms = expression.Terms;
      Init();
    }

    public ColumnTerm ColumnTerm
    {
      // Null when the first term is not a ColumnTerm, which makes Init fail.
      get { return Terms[0] as ColumnTerm; }
    }

    public string CteAlias
    {
      get
      {
        // The alias is assigned lazily on first read, so every later read returns the same name.
        if (mCteAlias == string.Empty)
          mCteAlias = QueryBuilder.NewCteAlias;
        return mCteAlias;
      }
      set { mCteAlias = value; }
    }

    public override QueryBuilder QueryBuilder { get { return ColumnTerm.QueryBuilder; } }

    public SelectQuery SelectQuery
    {
      get
      {
        // The recursive table SELECT statement
        QueryBuilder dummyQueryBuilder = new QueryBuilder();
        dummyQueryBuilder.Tables.Add(Table.TableName, Table);
        SelectQuery recursiveQuery = new SelectQuery(dummyQueryBuilder);
        string idPath = dummyQueryBuilder.MakePath(Table.TableName, "ID");
        recursiveQuery.SelectPath(idPath);
        return recursiveQuery;
      }
    }

    private List<Term> Terms { get; set; }

    /// <summary>
    /// Deliberately empty: the recursive parts refer back to this CTE and must not be hoisted
    /// again.
    /// </summary>
    protected internal override void GetWithItems(List<WithItem> withItems)
    {
      // None needed
    }

    private void Init()
    {
      // Create table
      string cteAlias = CteAlias;
      // The CTE exposes one column, ID, under a freshly assigned alias.
      Table = new Metadata.Table(cteAlias, "ID");

      // locals
      // Shares the caller's tables so paths like the parent table alias resolve here too.
      QueryBuilder queryBuilder = new QueryBuilder(){Tables = QueryBuilder.Tables};
      Metadata.Table referenceTable = ColumnTerm.Column.ReferenceTable;
      string referenceTableKey = queryBuilder.Tables.GetKey(referenceTable);
      int count = Terms.Count;
      Term[] unionTerms = new Term[count];

      // Select cteAlias.ID from, getting started
      // Path to cteAlias has just one column so it is just the table alias.
      SelectQuery selectQuery = new SelectQuery(queryBuilder);
      ColumnTerm cteTableIDColumnTerm = new ColumnTerm(new Source(queryBuilder.Sources, Table, cteAlias), "ID");
      ColumnTerm firstTableParentIDColumnTerm = selectQuery[queryBuilder.MakePath(referenceTableKey, "ParentID")];
      selectQuery.FromClause.List.Add(new Join(cteTableIDColumnTerm, firstTableParentIDColumnTerm));

      // Now the whole thing:
      // Get what we SELECT'ed by ParentID = cteAlias.ID
      selectQuery.SelectPath(queryBuilder.MakePath(referenceTableKey, referenceTable.PrimaryKey[0]));
      // The recursive SELECT goes last in the UNION ALL, after the anchor SELECTs built below from
      // terms 1 onward.
      unionTerms[count - 1] = selectQuery;
      // Add a SELECT for each further term
      for (int i = 1; i < count; i++)
      {
        selectQuery = new SelectQuery(queryBuilder);
        selectQuery.Select(Terms[i]);
        unionTerms[i - 1] = selectQuery;
      }
      Term = new Expression(Operator.UnionAll, unionTerms){Comment = string.Format("{0} CTE", referenceTableKey)};
    }
  }
}
