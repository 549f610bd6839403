/*
 * Base for a query clause. Its content is kept in Data, and the clause counts as empty while Data
 * is null. When not empty, it writes its keyword and then its content one indent level deeper.
 * Changes are reported to the owning Query through OnChange, and callers bracket them with paired
 * BeginUpdate and EndUpdate calls.
 */
using Alsavia.SQL.Commands;
using Alsavia.SQL.Elements.Terms;
#pragma warning disable 1591

namespace Alsavia.SQL.Elements.Clauses
{
  public abstract class Clause : Element
  {
    protected Clause(Query query)
    {
      Query = query;
    }

    protected abstract string Keyword { get; }

    protected object Data { get; set; }

    public virtual bool IsEmpty
    {
      get { return Data == null; }
    }

    public Query Query { get; private set; }

    public override QueryBuilder QueryBuilder
    {
      get { return Query.QueryBuilder; }
    }

    protected override SqlBuilder Write(SqlBuilder s)
    {
      if (!IsEmpty)
        WriteData(s.AddRes(Keyword).Tab()).Untab();
      return s;
    }

    protected internal void BeginUpdate(string description)
    {
      Changed(Action.Begin, this, description);
    }

    protected internal void Changed(Action action, Element element, string description)
    {
      Query.OnChange(this, action, element, description);
    }

    public virtual void Clear()
    {
      Data = null;
    }

    protected internal void EndUpdate()
    {
      Changed(Action.End, this, string.Empty);
    }

    protected abstract SqlBuilder WriteData(SqlBuilder s);
  }
}
