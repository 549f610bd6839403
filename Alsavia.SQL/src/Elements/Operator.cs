namespace Alsavia.SQL.Elements {
   using System;

   /// <summary>
   /// Most negated forms equal the base value OR'd with Alt (0x100). For example NotEqual 0x10D is
   /// Equal 0x00D | 0x100, and NotIn 0x117 is In 0x017 | 0x100. Some pairs share a low byte without
   /// being negations: Positive/Negative, Multiply/Divide, Plus/Minus, Union/Intersect and
   /// UnionAll/Except. Any and Some share 0x108, so they are the same value, and Enum.ToString may
   /// return either name. Testing (op &amp; Alt) != 0 therefore does not on its own mean "negated".
   /// None is 0, the default for an unset field.
   /// </summary>
   public enum Operator {
      /// <summary>Undefined operator.</summary>
      None = 0x0000,

      /// <summary>Negation prefix operator ¬ or NOT.</summary>
      Alt = 0x100,

      /// <summary>No operation unary operator: the value of the operand.</summary>
      Nop = 0x0001,

      /// <summary>Bitwise NOT ~ unary prefix operator, 1 if the same bit in the operand is set to 0.</summary>
      BitwiseNot = 0x0002,

      /// <summary>Positive unary prefix operator: the value of the operand.</summary>
      Positive = 0x0003,
      
      /// <summary>Negative unary prefix operator: the value of the operand times -1</summary>
      Negative = 0x103,

      /// <summary>True unary prefix operator: an empty or non-zero value.</summary>
      True = 0x0004,

      /// <summary>False ¬T or NOT T unary prefix operator: a zero value or an empty string.</summary>
      False = 0x0104,

      /// <summary>Empty unary keyword operator: precedes the name of a string-valued field, literal, or expression.</summary>
      Empty = 0x0005,

      /// <summary>NOT EMPTY unary keyword operator: precedes the name of a string-valued field, literal, or expression.</summary>
      NotEmpty = 0x0105,

      /// <summary>Null unary keyword operator: indicates that the left operand is undefined.</summary>
      Null = 0x0006,

      /// <summary>Not Null unary keyword operator: indicates that the left operand is not undefined.</summary>
      NotNull = 0x0106,

      /// <summary>NOT logical binary operator: a value that is true if the operand is false, or false if true.</summary>
      Not = 0x0007,

      /// <summary>ALL unary prefix operator with relational operator. (See relational operators, above.)</summary>
      All = 0x0008,
      
      /// <summary>ANY unary prefix operator with relational operator. (See relational operators, above.)</summary>
      Any = 0x108,
      
      /// <summary>SOME unary prefix operator with relational operator. (See relational operators, above.)</summary>
      Some = 0x108,

      /// <summary>Multiplies two numbers.</summary>
      Multiply = 0x0009,
      
      /// <summary>Divides dividend by divisor.</summary>
      Divide = 0x109,
      
      /// <summary>Modulo  (supplanted by Mod keyword) Returns the remainder resulting from the division of the dividend by the divisor.</summary>
      Modulo = 0x000A,

      /// <summary>Adds a value to another or evaluates a series of integral operands.</summary>
      Plus = 0x000B,
      
      /// <summary>Subtracts a value from another value or evaluates a series of non-negative operands.</summary>
      Minus = 0x10B,

      /// <summary>Bitwise AND binary operator: a result in which bits are set only if the corresponding bit of both operands is set to 1</summary>
      BitwiseAnd = 0x000C,

      /// <summary>Determines whether two or more values are equal.</summary>
      Equal = 0x000D,
      
      /// <summary>NE, !=, <> Not equal binary operator: Determines whether the preceding value is not equal to any one of the following values. If the values are not equal, the result is true; otherwise, it is false.</summary>
      NotEqual = 0x10D,

      /// <summary>LT, < Less-than binary operator: Determines whether the value of one expression is less than the value of another expression. If the value of the first expression is less than the value of the second, the result is true; otherwise, it is false.</summary>
      LessThan = 0x000E,
      
      /// <summary>NLT, !< Not less than binary operator: Determines whether the value of one expression is not less than the value of another expression. If the value of the first expression is >= the value of the second expression, the result is true; otherwise, it is false.</summary>
      NotLessThan = 0x10E,
      
      /// <summary>GT, > Greater than binary operator: Determines whether the value of one expression is greater than the value of another expression. If the value of the first expression is greater than the value of the second, the result is true; otherwise, it is false.</summary>
      GreaterThan = 0x000F,
      
      /// <summary>NGT, !> Not greater than binary operator: Determines whether the value of one expression is not greater than the value of another expression. If the value of the first expression is <= the value of the second expression, the result is true; otherwise, it is false.</summary>
      NotGreaterThan = 0x10F,

      /// <summary>Within (inclusive) binary operator: (the left operand precedes the right operand). Determines whether the value of one expression, which produces a range of ordered values, includes the value of another expression, which produces a range of ordered values where the boundary values are included within the data range specified by the left operand. Range comparison is based on a relationship between arrays, where all elements of the array are considered equally testable for presence within the pair of prospective boundary values specified below, the right operand.</summary>
      Within = 0x0010,
      
      /// <summary>Out of range (exclusive) binary operator: (the left operand precedes the right operand). Determines whether the value of one expression, which produces a range of ordered values, excludes the value of another expression, which produces a range of ordered values where the boundary values are excluded from the data range specified by the left operand. Range comparison is based on a relationship between arrays where each element of the first array is considered testable for presence within the pair of boundary values specified by the second array.</summary>
      NotWithin = 0x110,

      /// <summary>Inclusive comparison binary operator (the left operand precedes the right operand): Determines whether a stated new boundary value that is greater than or equal to the old boundary value included in the preceding condition is admitted to the range. Inclusive starting boundary inclusion or exclusion from within the second operator below is determined by a preceding occurrence of the Within. This latter-admitted value also becomes the boundary for any subsequent inclusive comparison operator.</summary>
      UpTo = 0x0011,
      
      /// <summary>Exclusive comparison: Works the same as UpTo, except that the limit must exceed or equal the value provided following the Within operator.</summary>
      NotUpTo = 0x111,

      /// <summary>Inclusive comparison binary operator: (the left operand precedes the right operand). Determines whether a stated new boundary value that is greater than or equal to the old boundary value included in the preceding condition is admitted to the range. Inclusive ending boundary inclusion or exclusion relative to the value supplied by either the first operand or the value specified by a preceding Within/NotWithin is determined by the graphical operator in the second operand below. This inclusive second operator also becomes the boundary of any subsequent inclusive comparison operator.</summary>
      Since = 0x0012,
      
      /// <summary>Exclusive comparison: Works the same as the Since (Inclusive comparison) operator, except that the limit must exceed the value provided following the Within/NotWithin operator.</summary>
      NotSince = 0x112,

      /// <summary>Bitwise OR binary operator: a value in which bits are set only if the corresponding bit of either or both operands is set to 1</summary>
      BitwiseOr = 0x0013,
      
      /// <summary>Bitwise XOR binary operator: a value in which bits are set only if the corresponding bit of one, but not both, operands is set to 1</summary>
      BitwiseXor = 0x0014,

      /// <summary>AND logical binary operator: a value that is true if both operands are true, or false otherwise</summary>
      And = 0x0015,
      
      /// <summary>NAND logical binary operator: a value that is true if either operand is false, or false otherwise</summary>
      Nand = 0x115,

      /// <summary>OR logical binary operator: a value that is true if either or both operands are true, or false otherwise</summary>
      Or = 0x0016,
      
      /// <summary>NOR logical binary operator: a value that is true if either operand is false, or false otherwise</summary>
      Nor = 0x116,

      /// <summary>In keyword operator: left operand is, or is not, an element of the value array represented by a literal vector constant, a single-field recordset constant or expression, or a named list of operands, or represented by optional operands OR a single-field, single-row fixed result set resolved from a table obtained by executing its Select clause. The latter is known as a subquery. (Yes, a subquery can yield many results, but it can only have one balance (i.e., a single-field result set). In and Not In keyword operator: returns the logical complement of the preceding keyword operator: left operand is not, or is, an element of the value set represented by a literal vector constant, a single-field recordset constant or expression, or a named list of operands, or a single-field result set resolved from a table obtained by executing its Select clause. The latter is known as a subquery. (Yes, a subquery can yield many results, but it can only have one balance (i.e., a single-field result set).</summary>
      In = 0x0017,
      
      /// <summary>Not In keyword operator: returns the logical complement of the preceding keyword operator: left operand is not, or is, an element of the value set represented by a literal vector constant, a single-field recordset constant or expression, or a named list of operands, or a single-field result set resolved from a table obtained by executing its Select clause. The latter is known as a subquery.</summary>
      NotIn = 0x117,

      /// <summary>Used to find a wildcard match in the first operand and a the content of a string literal in a second operand. The wildcard operator for SQL Server is "%". To make this server-agnostic, this wildcard operator will be changed to the glyph "*". It signifies any number of characters (0-N). The other wildcard operator for SQL Server is "_"; it is not supported here and should not be used due to its conflicting symbol with VarName symbols. MS-Access' wildcard for exactly one character of any value is "?" and for zero or more characters is "*" (of any value(s)); it, too, is not supported here.</summary>
      Like = 0x0018,
      
      /// <summary>May be used in place of "NOT Like"; same result as Not Like.</summary>
      NotLike = 0x118,

      /// <summary>Works the same as "Like", above, except that the wildcard is implied to trail the first operand, which must be a string literal.</summary>
      StartingWith = 0x0019,

      /// <summary>May be used in place of "NOT StartingWith". Works the same as "NOT Starting With".</summary>
      NotStartingWith = 0x119,

      /// <summary>Works the same as "StartingWith", above, except that the wildcard is implied to both lead and trail the string literal in the first Operand.</summary>
      Containing = 0x001A,
      
      /// <summary>May be used in place of "NOT Containing". Works the same as "NOT Containing".</summary>
      NotContaining = 0x11A,

      /// <summary>Works the same as "Starting With", above, except that the wildcard is implied to lead the string literal in the first Operand. When the field name in first operand 1 is preceded by the "EndingWith" operator, this is just a different equivalent mechanism for expressing "Field1" etc. This operator may also be expressed in the negative (NotEndingWith, for which the negating Not may appear in a Where clause).</summary>
      EndingWith = 0x001B,
      
      /// <summary>May be used in place of "NOT EndingWith". Works the same as "NOT EndingWith".</summary>
      NotEndingWith = 0x11B,

      /// <summary>Union operator: Concatenates two field name lists with no duplicate entries.</summary>
      Union = 0x001C,
      
      /// <summary>Intersect operator: Produces a list of operand field names that are present in both field name lists.</summary>
      Intersect = 0x11C,

      /// <summary>UnionAll operator: Concatenates two field name lists, keeping duplicate entries.</summary>
      UnionAll = 0x001D,
      
      /// <summary>Except operator: Produces a list of operand field names that are present in the first field name list but not in the second field name list.</summary>
      Except = 0x11D,

      /// <summary>Assignment operator: Assigns an operand value or expression result to a targeted named operand receptor.</summary>
      Assign = 0x001E,

      /// <summary>Between operator: Determines whether a value lies between two boundary values.</summary>
      Between = 0x001F,

      /// <summary>Not Between operator: Determines whether a value lies outside two boundary values.</summary>
      NotBetween = 0x11F,

      /// <summary>Xml field existence operator.</summary>
      XmlFieldExists = 0x0020
   }
}
