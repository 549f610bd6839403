/*
 * A SearchClause subclass built on a Query that supplies "WHERE" as its Keyword and inherits
 * everything else.
 */
namespace Alsavia.SQL.Elements.Clauses {
   using OblaVo.Utilities;
   using Alsavia.SQL.Elements;
   using Alsavia.SQL.Metadata;
   using Alsavia.SQL.Elements.Terms;


   public class WhereClause : SearchClause {
      public WhereClause(Query query)
         : base(query) { }
      protected override string Keyword { get { return "WHERE"; } }
   }
}
