using System;
using System.Collections.Generic;
using System.Linq;
using Alsavia.SQL.Elements.Terms;
#pragma warning disable 1591

namespace Alsavia.SQL.Elements.Clauses
{
  /// <summary>
  /// The WITH clause; writes XML namespaces first, then recursive CTEs, then the remaining items.
  /// </summary>
  public class WithClause : ListClause
  {
    public WithClause(Query query) : base(query)
    {
    }

    public WithItem this[int index]
    {
      get { return (WithItem)List[index]; }
    }

    protected override string Keyword
    {
      get { return "WITH"; }
    }

    public List<Element> NonVirtuals
    {
      get
      {
        List<Element> nonVirtuals = new List<Element>(List);
        // Recursions are excluded here because WriteData writes them separately, ahead of other
        // items.
        nonVirtuals.RemoveAll(e => e is XmlNamespace || e is Recursion);
        return nonVirtuals;
      }
    }

    public List<Element> Recursions
    {
      get
      {
        List<Element> recursions = new List<Element>();
        foreach (Recursion item in List.OfType<Recursion>())
          recursions.Add(item);
        return recursions;
      }
    }

    public List<Element> XmlNamespaces
    {
      get
      {
        List<Element> xmlNamespaces = new List<Element>();
        foreach (XmlNamespace item in List.OfType<XmlNamespace>())
          xmlNamespaces.Add(item);
        return xmlNamespaces;
      }
    }

    public void Add(WithItem withItem)
    {
      List.Add(withItem);
    }

    protected internal Metadata.Table FindTable(string tableKey)
    {
      // Only CommonTableExpression items are searched; the first whose name equals the key wins,
      // and null means none matched.
      foreach (CommonTableExpression t in this.OfType<CommonTableExpression>())
      {
        Metadata.Table table = t.Table;
        if (table.TableName == tableKey)
          return table;
      }
      return null;
    }

    protected internal override void GetWithItems(List<WithItem> withItems)
    {
      // An item collected already, as the root's WITH holds what it gathered at the last change,
      // is skipped, so each is written once.
      var newWithItems = List.OfType<WithItem>().Where(withItem => !withItem.IsVirtual && !withItems.Contains(withItem)).ToList();
      withItems.AddRange(newWithItems);
      // Nested items are appended after their parents, so the list holds outer items before inner
      // ones.
      foreach (WithItem newWithItem in newWithItems)
        newWithItem.GetWithItems(withItems);
    }

    protected internal void SetWithItems(List<WithItem> withItems)
    {
      // Replaces the whole content rather than merging, and records no change, so the items set
      // stay until the next change of the query.
      Clear();
      List.AddRange(withItems);
    }

    protected override SqlBuilder Write(SqlBuilder s)
    {
      // Only the root query writes WITH; it holds the items of the queries under it.
      return Query.RootQuery == Query ? base.Write(s) : s;
    }

    protected override SqlBuilder WriteData(SqlBuilder s)
    {
      List<Element> xmlNamespaces = XmlNamespaces;
      List<Element> recursions = Recursions;
      List<Element> nonVirtuals = NonVirtuals;
      if (xmlNamespaces.Count > 0)
        WriteElementList(s.Add("XMLNAMESPACES").Newline().Begin().Tab(), XmlNamespaces).Untab().End().Add((recursions.Count + nonVirtuals.Count) > 0, ',').Newline();
      if (recursions.Count > 0)
        WriteElementList(s, recursions).Add(nonVirtuals.Count > 0, ',');
      if (nonVirtuals.Count > 0)
        WriteElementList(s, nonVirtuals);
      return s;
    }
  }
}
