namespace Alsavia.SQL.Elements.Clauses{
    /// <summary>Specifies if the query should account for duplicate record sets</summary>
   public enum Selectivity {
      /// <summary>Include duplicate record sets in a query result-set</summary>
      ALL,
      
      /// <summary>Exclude duplicate record sets in a query result-set</summary>
      DISTINCT
   }
}
