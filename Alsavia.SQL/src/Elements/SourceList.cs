using System.Collections.Generic;
using Alsavia.SQL.Elements.Terms;
using Alsavia.SQL.Metadata;

namespace Alsavia.SQL.Elements
{
    //  A source list is exactly what the name implies: a collection of source objects:
	public class SourceList : List<Source>
	{
		public SourceList(QueryBuilder queryBuilder)
		{
			this.QueryBuilder = queryBuilder;
		}
		
		protected internal QueryBuilder QueryBuilder { get; private set; }
		
		//  Add is an overload of the List<Source> method:
		public Source Add(Table table, string tablePath)
		{
			var source = new Source(this, table, tablePath);
			base.Add(source);
			return source;
		}
    }
}
