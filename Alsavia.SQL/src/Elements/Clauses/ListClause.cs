/*
 * Clause whose content is an ElementList created lazily on first access to List, so reading Count
 * or enumerating makes an empty list. Elements are written one per line with commas between them,
 * and With items are gathered from each element in turn. Additions by path go through AddPaths,
 * which wraps the per-path AddPath calls in one Begin/End update.
 */
using System.Collections;
using System.Collections.Generic;
using Alsavia.SQL.Elements.Clauses;
using Alsavia.SQL.Elements.Terms;
#pragma warning disable 1591

namespace Alsavia.SQL.Elements.Clauses
{
  public abstract class ListClause : Clause, IEnumerable
  {
    protected ListClause(Alsavia.SQL.Elements.Terms.Query query) : base(query)
    {
    }

    public int Count
    {
      get { return List.Count; }
    }

    public override bool IsEmpty
    {
      // The base check comes first, so an untouched clause reports empty without creating a list.
      get { return base.IsEmpty || List.Count == 0; }
    }

    protected internal ElementList List
    {
      get
      {
        if (Data == null)
        {
          List = new ElementList(this);
        }
        return (ElementList)Data;
      }
      set { Data = value; }
    }

    protected internal virtual void AddPath(AggregateFunction aggregateFunction, string path)
    {
      throw new System.NotImplementedException();
    }

    protected internal void AddPaths(params string[] paths)
    {
      AddPaths(AggregateFunction.None, paths);
    }

    protected internal void AddPaths(AggregateFunction aggregateFunction, params string[] paths)
    {
      // The description shows the aggregate function (blank for None) and only the head of the
      // first path. An empty paths array gives "Add ('')".
      BeginUpdate(string.Format("Add {0}('{1}')", aggregateFunction != AggregateFunction.None ? aggregateFunction.ToString() : string.Empty, paths.Length > 0 ? QueryBuilder.Head(paths[0]) : string.Empty));
      try
      {
        foreach (string path in paths)
        {
          AddPath(aggregateFunction, path);
        }
      }
      finally
      {
        // EndUpdate runs even if an AddPath throws, so every Begin stays paired with an End.
        EndUpdate();
      }
    }

    protected internal override void GetWithItems(List<WithItem> withItems)
    {
      foreach (Element element in this)
      {
        element.GetWithItems(withItems);
      }
    }

    protected override SqlBuilder WriteData(SqlBuilder s)
    {
      return WriteElementList(s, List);
    }

    protected static SqlBuilder WriteElementList(SqlBuilder s, List<Element> elementList)
    {
      // For three elements, commas follow only the first two, and every element, the last
      // included, ends with a newline.
      for (int last = elementList.Count - 1, index = 0; index <= last; index++)
      {
        elementList[index].WriteSQL(s);

        if (index < last)
          s.Add(',');

        s.Newline();
      }
      return s;
    }

    public IEnumerator GetEnumerator()
    {
      return List.GetEnumerator();
    }
  }
}
