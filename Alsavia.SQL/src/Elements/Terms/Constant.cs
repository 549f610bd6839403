using System;
using System.Globalization;
using Alsavia.SQL;
using Alsavia.SQL.Elements;

namespace Alsavia.SQL.Elements.Terms
{
   /// <summary>Represents a user input: a constant value from the original Query.</summary>
   public class Constant : Term
   {
      /// <summary>Makes a new Constant.</summary>
      /// <param name="value">The value associated with the term.</param>
      public Constant(object value) 
      { 
         Value = value; 
      }

      private string AsString
      {
         get
         {
            if (Value == null) 
               return string.Empty;
            if (Value is DateTime) {
               DateTime dt = (DateTime)Value;
               // A midnight value is written date-only, e.g. 20240105; otherwise as 20240105
               // 13:45:00, whatever the culture.
               return dt.ToString(dt.TimeOfDay == TimeSpan.Zero ? "yyyyMMdd" : "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture); // This flags our midnight shadow which can be overwritten by a sufficiently specific range
            }
            // Numbers are written with a decimal point, as SQL reads them, whatever the culture.
            return Convert.ToString(Value, CultureInfo.InvariantCulture);
         }
      }

      /// <summary>Gets the DataKind of this Constant.</summary>
      public override OblaVo.Utilities.DataKind DataKind { get { return Utils.ToDataKind(Value); } }

      /// <summary>The type of the Value, or null if the value is null.</summary>
      public override Type DataType { get { return Value != null ? Value.GetType() : null; } }

      private bool IsString { get { return Value is char || Value is string; } }

      public override QueryBuilder QueryBuilder { get { return null; } }

      /// <summary>Gets or sets the value held in the Term.</summary>
      public object Value { get; set; }

      /// <summary>Writes out the value of the Constant.</summary>
      protected override SqlBuilder Write(SqlBuilder s)
      {
         if (Value is bool)
            return s.Add("{0}", (bool)Value ? 1 : 0);
         if (Value is Enum)
            return s.Add("{0}", (int)Value); // Just put out the value in case it is used in a CASE statement
         if (IsString)
            return s.Add("'{0}'", AsString.Replace("'", "''"));
         if (Value is DateTime)
            return s.Add("'{0}'", AsString);
         return s.Add(AsString);
      }
   }
}
