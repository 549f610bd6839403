namespace Alsavia.SQL.Elements {
   /// <summary>Specifies the order preference for a field in a query, SQL only supports ASC and DESC</summary>
   public enum Order {
      /// <summary>
      /// ASC is 0, so an unset Order means ascending.
      /// </summary>
      ASC,
      DESC,
   }
}
