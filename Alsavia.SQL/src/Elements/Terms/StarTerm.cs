/*
 * Term that writes a bare *. It belongs to no query builder, has the data kind Nothing, and can
 * only be created within this assembly.
 */
using OblaVo.Utilities;
#pragma warning disable 1591

namespace Alsavia.SQL.Elements.Terms
{
  public class StarTerm : Term
  {
    internal StarTerm()
    {
    }

    public override DataKind DataKind
    {
      get { return DataKind.Nothing; }
    }

    public override QueryBuilder QueryBuilder
    {
      get { return null; }
    }

    protected override SqlBuilder Write(SqlBuilder s)
    {
      return s.Add('*');
    }
  }
}
