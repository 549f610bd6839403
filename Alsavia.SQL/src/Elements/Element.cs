/*
 * Root of the SQL object tree. Each element writes its own text into an SqlBuilder through Write,
 * with its optional comment written first. ToSQL builds through SqlBuilder.Build, while
 * ToString(newline, tabChar, tabCount) goes through SqlBuilder.Say.
 */
using System;
using System.Collections.Generic;
using Alsavia.SQL.Elements.Terms;

#pragma warning disable 1591

namespace Alsavia.SQL.Elements
{
  public abstract class Element
  {
    private string mComment;

    public string Comment
    {
      get { return mComment; }
      set { mComment = value == null ? null : string.Format(" /* {0} */ ", value.Replace("*/", "* /")); }
    }

    public abstract QueryBuilder QueryBuilder { get; }

    protected virtual SqlBuilder DoSay(SqlBuilder s)
    {
      return Write(s);
    }

    /// <summary>
    /// Does nothing here; elements that hold With items or sub-terms override it to add theirs to
    /// the list.
    /// </summary>
    protected internal virtual void GetWithItems(List<WithItem> withItems)
    {
    }

    public SqlBuilder Say(SqlBuilder s)
    {
      // Say goes through the overridable DoSay, while WriteSQL calls Write directly.
      return DoSay(s.Add(Comment ?? string.Empty));
    }

    public string ToSQL()
    {
      return ToSQL(Environment.NewLine, ' ', 2);
    }

    public string ToSQL(string newline, char tabChar, int tabCount)
    {
      return new SqlBuilder(newline, tabChar, tabCount).Build(this).ToString();
    }

    public override string ToString()
    {
      return ToSQL(Environment.NewLine, ' ', 2);
    }

    public string ToString(string newline, char tabChar, int tabCount)
    {
      return new SqlBuilder(newline, tabChar, tabCount).Say(this).ToString();
    }

    protected abstract SqlBuilder Write(SqlBuilder s);

    public SqlBuilder WriteSQL(SqlBuilder s)
    {
      return Write(s.Add(Comment ?? string.Empty));
    }
  }
}
