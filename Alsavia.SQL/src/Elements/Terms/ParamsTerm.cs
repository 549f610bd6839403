/*
 * Base for terms made of a template and a parameter array. The query builder comes from the first
 * element parameter that has one, and With items are gathered from every element parameter.
 */
using OblaVo.Utilities;

namespace Alsavia.SQL.Elements.Terms
{
  ///<summary>
  /// Parent of a class that has a string format containing terms, not necessarily containing Parameter elements.
  /// </summary>
  public abstract class ParamsTerm : Term
  {
    protected ParamsTerm(string template, params object[] parameters)
    {
      Template = template;
      // The array is stored as passed in, and the public setter lets it be replaced later.
      Parameters = parameters;
    }

    public object[] Parameters { get; set; }

    public override QueryBuilder QueryBuilder
    {
      get
      {
        // Non-element parameters are skipped; for ["x", column], the column's builder is returned.
        foreach (object parameter in Parameters)
        {
          if (parameter is Element)
          {
            QueryBuilder parameterQueryBuilder = ((Element)parameter).QueryBuilder;
            if (parameterQueryBuilder != null)
              return parameterQueryBuilder;
          }
        }
        return null;
      }
    }

    protected string Template { get; private set; }

    protected internal override void GetWithItems(System.Collections.Generic.List<WithItem> withItems)
    {
      foreach (object parameter in Parameters)
      {
        if (parameter is Element)
          ((Element)parameter).GetWithItems(withItems);
      }
    }
  }
}
