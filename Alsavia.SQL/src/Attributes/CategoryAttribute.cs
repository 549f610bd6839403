/*
 * Tags a method with a FunctionCategory; the parameterless form records Unknown, and the category
 * cannot change after construction.
 */
namespace Alsavia.SQL.Attributes {

	using System;

	using Alsavia.SQL.Elements.Terms;

	public class CategoryAttribute : Attribute {

		public CategoryAttribute()
			: this(FunctionCategory.Unknown) {
		}

		public CategoryAttribute(FunctionCategory category) {
			this.Category = category;
		}

		public FunctionCategory Category { get; private set; }
	}
}
