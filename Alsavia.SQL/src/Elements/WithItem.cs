/*
 * Base for entries of a WITH clause, fixing at construction whether the item is virtual; it has no
 * query builder of its own.
 */
using Alsavia.SQL.Elements.Terms;
using OblaVo.Utilities;

#pragma warning disable 1591

namespace Alsavia.SQL.Elements
{
  public abstract class WithItem : Element
  {
    protected WithItem(bool isVirtual)
    {
      IsVirtual = isVirtual;
    }

    public bool IsVirtual { get; private set; }

    public override QueryBuilder QueryBuilder
    {
      get { return null; }
    }
  }
}
