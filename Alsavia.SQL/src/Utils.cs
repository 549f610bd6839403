/*
 * Static helpers that map between SQL Server type names, CLR types and DataKind values, test
 * DataKind lookup bits, and format byte arrays as hex. The mappings lose detail, so a round trip
 * can change the type: "int" becomes Integral and then "bigint", while "nchar" becomes
 * AlphaNumeric and then "ntext".
 */
namespace Alsavia.SQL {
   using System;
   using System.Data.Sql;
   using System.Text;
   using System.Text.RegularExpressions;
   using OblaVo.Utilities;

   
   public static class Utils {
      /// <summary>
      /// Writes "0x" and two uppercase hex digits per byte for at most maxCount bytes, then "..."
      /// if any bytes were left out. For arrays of eight bytes or fewer it also appends the
      /// big-endian value in decimal, so {0x01, 0x02} with maxCount 4 gives "0x0102 (258)".
      /// </summary>
      public static string ByteArrayToHex(byte[] byteArray, int maxCount) {
         StringBuilder sb = new StringBuilder("0x");
         ulong ulongValue = 0;
         int byteCount = byteArray.Length;
         for (int i = 0; i < Math.Min(byteCount, maxCount); i++) {
            byte octet = byteArray[i];
            sb.AppendFormat("{0:X2}", octet);
            // A ulong holds at most eight bytes, so longer arrays skip the decimal value entirely.
            if (byteCount <= 8) {
               ulongValue = (ulongValue << 8) | octet;
            }
         }
         if (byteCount > maxCount) {
            sb.Append("...");
         }
         if (byteCount <= 8) {
            sb.AppendFormat(" ({0})", ulongValue);
         }
         return sb.ToString();
      }
      public static DataKind GetDefaultDataKind(string sqlType) {
         // The pattern takes everything before the first "(", so "nvarchar(50)" matches
         // "nvarchar". The match is exact and case-sensitive, so "INT" or "int " fall through to
         // Undefined.
         Match m = Regex.Match(sqlType, @"[^(]*");
         switch (m.Value) {
            case "bit": return DataKind.Logical;
            case "tinyint": case "smallint": case "int": case "bigint": return DataKind.Integral;
            case "decimal": case "float": case "numeric": case "real": return DataKind.Number;
            case "money": return DataKind.NumberWithCurrency;
            case "datetime": return DataKind.DateTime;
            case "nvarchar": return DataKind.AlphaOnly;
            case "nchar": case "ntext": case "text": case "varchar": return DataKind.AlphaNumeric;
            case "image": case "binary": case "varbinary": case "timestamp": return DataKind.Binary;
            default: return DataKind.Undefined;
         }
      }
      /// <summary>
      /// True when dataKind shares any bit with ValidList or Lookup; IsHierLookup tests ValidHier
      /// and LookupHier the same way.
      /// </summary>
      public static bool IsFlatLookup(this DataKind dataKind) {
         return 0 != (dataKind & (DataKind.ValidList | DataKind.Lookup));
      }
      public static bool IsHierLookup(this DataKind dataKind) {
         return 0 != (dataKind & (DataKind.ValidHier | DataKind.LookupHier));
      }
      public static bool IsLookup(this DataKind dataKind) {
         return IsFlatLookup(dataKind) || IsHierLookup(dataKind); 
      }
      /// <summary>
      /// Only Type.Name is compared, not the namespace. Decimal, Char, any unlisted type and null
      /// all give Undefined.
      /// </summary>
      public static DataKind ToDataKind(this Type type) {
         if (type != null) {
            switch (type.Name) {
               case "Boolean": return DataKind.Logical; 
               case "SByte": case "Int16": case "Int32": case "Int64": case "IntPtr":
               case "Byte": case "UInt16": case "UInt32": case "UInt64": case "UIntPtr":
                  return DataKind.Integral;
               case "Single": case "Double": return DataKind.Number;
               case "DateTime": return DataKind.DateTime;
               case "String": return DataKind.AlphaOnly;
            }
         }            
         return DataKind.Undefined;  
      }
      /// <summary>
      /// A null value skips GetType and yields Undefined, while a boxed int gives Integral.
      /// </summary>
      public static DataKind ToDataKind(this object value) {
         return ToDataKind(value?.GetType());
      }
      /// <summary>
      /// Integral maps to long and NumberWithCurrency to double, whatever the original width;
      /// unlisted kinds return null.
      /// </summary>
      public static Type ToDataType(this DataKind dataKind) {
         switch (dataKind) {
            case DataKind.Logical: return typeof(bool);
            case DataKind.Integral: return typeof(long);
            case DataKind.Number: case DataKind.NumberWithCurrency: return typeof(double);
            case DataKind.DateTime: return typeof(System.DateTime);
            case DataKind.AlphaOnly: case DataKind.AlphaNumeric: return typeof(string);
            case DataKind.ListCode: case DataKind.LookupCode: return typeof(int);
            case DataKind.ListDescr: case DataKind.ListUCase: case DataKind.LookupDescr: case DataKind.LookupUCase:
               return typeof(string);
            case DataKind.Binary: return typeof(object);
            default: return null;
         }
      }
      public static string ToSqlType(this DataKind dataKind) {         
         switch (dataKind) {
            case DataKind.Logical: return "bit";
            case DataKind.Integral: return "bigint";
            case DataKind.Number: return "float";
            case DataKind.NumberWithCurrency: return "money";
            case DataKind.DateTime: return "datetime";
            case DataKind.AlphaOnly: return "nvarchar";
            case DataKind.AlphaNumeric: return "ntext";
            case DataKind.ListCode: case DataKind.LookupCode: return "int";
            case DataKind.ListDescr: case DataKind.ListUCase: case DataKind.LookupDescr: case DataKind.LookupUCase:
               return "nvarchar";
            case DataKind.Binary: return "image";
            // Every unlisted kind, Undefined included, is written as "xml".
            default: return "xml";
         }
      }
   }
}
