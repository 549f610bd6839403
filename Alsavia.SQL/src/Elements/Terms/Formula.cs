/*
 * Term written by filling a format string with its parameters. Element parameters are rendered as
 * their own SQL text and all others by ToString. Its data kind is Nothing.
 */
using System.Linq;
using OblaVo.Utilities;
#pragma warning disable 1591

namespace Alsavia.SQL.Elements.Terms
{
  public class Formula : ParamsTerm
  {

    public Formula(string format, params object[] parameters) : base(format, parameters)
    {
    }

    public override DataKind DataKind
    {
      get { return DataKind.Nothing; }
    }

    public string Format 
    {
      get { return Template; }
    }

    public override QueryBuilder QueryBuilder
    {
      get
      {
        // Returns the first element parameter that has a builder, or null when none has one.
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

    protected override SqlBuilder Write(SqlBuilder s)
    {
      // Each element parameter is rendered through ToSQL with a fresh default builder rather than
      // into s, so it uses the system newline and two-space tabs.
      return s.Add(Format, Parameters.Select(p => p is Element ? ((Element)p).ToSQL() : p.ToString()).ToArray());
    }
  }
}
