namespace Alsavia.SQL.Elements.Terms {
   /// <summary>
   /// Omitted is defined as Any, so both are 0, the default value. Here Some is 2 and differs from
   /// Any, unlike in Operator where the two are equal.
   /// </summary>
   public enum Quantifier {
      /// <summary>No operation when omitted</summary>
      Omitted = Any,
      
      /// <summary>Preceding relational operator must pass any group member in a subquery</summary>
      Any = 0,
      
      /// <summary>must pass every group member in a subquery</summary>
      All,
      
      /// <summary>alias for Any</summary>
      Some,
   }

}
