/*
 * Checks the custom DevExpress criteria functions that ConditionTranslator registers, and the SQL
 * Server text they format to. Function finds a function by name in the translator's list and
 * asserts that the same instance is registered with CriteriaOperator. It then casts the function
 * so a test can call Format with a provider type and SQL literals.
 */
using System;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using OblaVo.Metadata;
using Xunit;

namespace OblaVo.Filters.Conditions.Tests
{
	public class FunctionTests
	{
		private static ICustomFunctionOperatorFormattable Function(string name)
		{
			ICustomFunctionOperator function = ConditionTranslator.CustomFunctionOperators.Single(f => f.Name == name);
			Assert.Same(function, CriteriaOperator.GetCustomFunction(name));
			return (ICustomFunctionOperatorFormattable)function;
		}

		[Fact]
		public void DynamicFieldCriteriaAndTheirSql()
		{
			const string field = "F0123456789abcdef0123456789abcdef";
			IssueLookupValues lookups = new IssueLookupValues();
			lookups.Types["Issue." + field] = DataType.String;
			// Because this path is typed String in the lookups, it translates to a pair of dynamic
			// field calls rather than a column: one checks that the field exists, the other reads
			// it as nvarchar(max).
			Condition condition = new SimpleCondition("Issue." + field, "eq", "x") { LookupValues = lookups };
			Assert.Equal("DynamicFieldExists('" + field + "') And DynamicFieldGetValue('" + field + "', 'nvarchar(max)') = 'x'", condition.ToCriteriaString("Issue"));

			Type provider = typeof(MSSqlConnectionProvider);
			// Arguments arrive as quoted N literals, and the formatted SQL uses the bare name
			// inside its XML path.
			Assert.Equal("OccurrenceAlias.ReportDataXml.exist('/NS:" + field + "[1]') = 1", Function("DynamicFieldExists").Format(provider, "N'" + field + "'"));
			Assert.Equal("OccurrenceAlias.ReportDataXml.value('/NS:" + field + "[1]/NS:Value[1]','nvarchar(max)')",
				Function("DynamicFieldGetValue").Format(provider, "N'" + field + "'", "N'nvarchar(max)'"));
			Assert.Equal("CONTAINS([Title], N'foo')", Function("FullTextContains").Format(provider, "[Title]", "N'foo'"));
			// Doubled quotes in the literal come back as single quotes, and the SQL is wrapped in
			// parentheses.
			Assert.Equal("(Voyage.Port = 'Oslo')", Function("CustomSql").Format(provider, "N'Voyage.Port = ''Oslo'''"));
		}

		[Fact]
		public void SmartDateShowsTheTimeOnlyWhenThereIsOne()
		{
			string sql = Function("SmartDate").Format(typeof(MSSqlConnectionProvider), "[Due]");
			Assert.Contains("CASE WHEN (CONVERT(VARCHAR(12), [Due], 114) <> '00:00:00:000')", sql);
			Assert.Contains("THEN CONVERT(VARCHAR(10), [Due], 103) + ' ' + CONVERT(VARCHAR(5), [Due], 108)", sql);
			// A provider type with no SmartDate SQL, here object, throws NotSupportedException.
			Assert.Throws<NotSupportedException>(() => Function("SmartDate").Format(typeof(object), "[Due]"));
		}
	}
}
