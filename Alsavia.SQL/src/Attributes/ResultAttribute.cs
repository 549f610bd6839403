/*
 * Attribute that tags a member with the DataKind its result has, fixed when it is constructed.
 */
using System;
using OblaVo.Utilities;
#pragma warning disable 1591

namespace Alsavia.SQL.Attributes
{
  public class ResultAttribute : Attribute
  {
    public ResultAttribute(DataKind dataKind)
    {
      DataKind = dataKind;
    }

    public DataKind DataKind { get; private set; }
  }
}
