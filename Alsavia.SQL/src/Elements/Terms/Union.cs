/*
 * Query made of several SELECT queries joined by UNION ALL. Its only clause is a WITH clause,
 * which is written before the first select. Column lookups return the first member's match, and
 * result columns follow the first member query.
 */
using System.Collections.Generic;
using Alsavia.SQL.Elements.Clauses;
using OblaVo.Utilities;

#pragma warning disable 1591

namespace Alsavia.SQL.Elements.Terms
{
  public class Union : Query
  {
    private readonly List<SelectQuery> mSelectQueries = new List<SelectQuery>();

    public Union(QueryBuilder queryBuilder) : base(queryBuilder)
    {
      Clauses = new Clauses.Clause[] {new WithClause(this)};
    }

    public override DataKind DataKind
    {
      get { return DataKind.Nothing; }
    }

    public override bool IsEmpty
    {
      get { return SelectQueries.Count < 1; }
    }

    public List<SelectQuery> SelectQueries
    {
      get { return mSelectQueries; }
    }

    public WithClause WithClause
    {
      get { return (WithClause)Clauses[0]; }
    }

    public void Add(SelectQuery selectQuery)
    {
      SelectQueries.Add(selectQuery);
      // Reported with a null clause, since the member list is not held in a clause.
      OnChange(null, Commands.Action.AddElement, selectQuery, "");
    }

    public override ColumnTerm GetColumnTerm(string columnPath, bool canJoin)
    {
      foreach (var sq in SelectQueries)
      {
        ColumnTerm ct = sq.GetColumnTerm(columnPath, canJoin);
        if (ct != null)
          return ct;
      }
      return null;
    }

    protected override Clauses.SelectClause GetSelectClause()
    {
      // Result columns follow the first select. This returns null when there are no members, so
      // GetDataTable returns an empty table without running the query.
      return SelectQueries.Count > 0 ? SelectQueries[0].SelectClause : null;
    }

    protected internal override void GetWithItems(List<WithItem> withItems)
    {
      // Its own items first, as a SelectQuery collects its WITH clause before its other clauses.
      WithClause.GetWithItems(withItems);
      foreach (var selectQuery in SelectQueries)
        selectQuery.GetWithItems(withItems);
    }

    protected internal override void SetWithItems(List<WithItem> withItems)
    {
      WithClause.SetWithItems(withItems);
    }

    protected override SqlBuilder Write(SqlBuilder s)
    {
      // Written directly here, because the member queries are not in Clauses.
      WithClause.WriteSQL(s);
      bool first = true;
      foreach (SelectQuery selectQuery in SelectQueries)
      {
        if (first)
          first = false;
        else
        {
          // The separator goes only between members; two queries give select, UNION ALL, select.
          s.Add("UNION ALL").Newline();
        }
        selectQuery.WriteSQL(s);
      }
      return s;
    }
  }
}
