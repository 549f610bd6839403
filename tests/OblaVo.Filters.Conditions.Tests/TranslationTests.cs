/*
 * Checks how conditions become DevExpress criteria strings relative to the Issue context. Criteria
 * attaches the shared lookups and translates. The constructor registers the location helper and
 * sets a static identity provider, which Dispose clears. Because that provider is shared, test
 * parallelisation is turned off for the whole assembly. The expected strings show context prefixes
 * stripped, date equality widened to a day, periods turned into ranges, hierarchical lookups
 * turned into id-or-path matches, and collection conditions grouped.
 */
using System;
using DevExpress.Data.Filtering;
using OblaVo.Metadata;
using OblaVo.Utilities;
using Xunit;

namespace OblaVo.Filters.Conditions.Tests
{
	public class TranslationTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so types and periods added by one test don't
		/// reach another.
		/// </summary>
		private readonly IssueLookupValues mLookups = new IssueLookupValues();

		public TranslationTests()
		{
			mLookups.RegisterHelper(new LocationHelper(mLookups));
			// Static, so every translation uses it until Dispose resets it to null.
			ConditionTranslator.IdentityProvider = new Session();
		}

		public void Dispose()
		{
			ConditionTranslator.IdentityProvider = null;
		}

		private string Criteria(Condition condition)
		{
			// Overwrites the condition's LookupValues before translating. Issue is the context
			// whose prefix is removed from paths.
			condition.LookupValues = mLookups;
			return condition.ToCriteriaString("Issue");
		}

		[Fact]
		public void TextAndNumberConditionsWithNegation()
		{
			Assert.Equal("[Title] Like '%foo%'", Criteria(new SimpleCondition("Issue.Title", "co", "foo")));
			// The negated gt becomes <=. Contains splits on spaces into one Like per word, and the
			// underscore is bracketed so Like matches it literally.
			Assert.Equal("([Title] Like '%foo%' And [Title] Like '%b[_]r%') And [Count] <= 2",
				Criteria(new SimpleCondition("Issue.Title", "co", "foo b_r") & !new SimpleCondition("Issue.Count", "gt", 2)));
			// NotStartingWith becomes Not around a prefix Like, and bt becomes Between with both
			// values.
			Assert.Equal("Not ([Title] Like 'foo%') Or [Count] Between(1, 5)",
				Criteria(new SimpleCondition("Issue.Title", Operator.NotStartingWith, "foo") | new SimpleCondition("Issue.Count", "bt", 1, 5)));
			// co on a Number field is a bitwise test: it holds when any bit of 4 is set.
			Assert.Equal("[Count] & 4 <> 0", Criteria(new SimpleCondition("Issue.Count", "co", 4)));
		}

		[Fact]
		public void DateConditionCoversTheDay()
		{
			// Equality to a date becomes a half-open range over the whole day on the DueDateTime
			// column. Its negation becomes outside the day, joined with Or.
			Assert.Equal("[DueDateTime] >= #2024-03-01# And [DueDateTime] < #2024-03-02#",
				Criteria(new SimpleCondition("Issue.DueDate", "eq", new DateTime(2024, 3, 1))));
			Assert.Equal("[DueDateTime] < #2024-03-01# Or [DueDateTime] >= #2024-03-02#",
				Criteria(!new SimpleCondition("Issue.DueDate", "eq", new DateTime(2024, 3, 1))));
		}

		[Fact]
		public void PeriodConditionsBecomeDateRanges()
		{
			DateTime month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
			// Periods are built from today, so the expected range is computed the same way: from
			// the first of this month to the first of the next.
			Assert.Equal(string.Format("[DueDateTime] >= #{0:yyyy-MM-dd}# And [DueDateTime] < #{1:yyyy-MM-dd}#", month, month.AddMonths(1)),
				Criteria(new SimpleCondition("Issue.DueDate", "in", Period.ThisMonth)));
			// A period of the caller's own, e.g. a financial quarter.
			mLookups.Periods[3] = new DateTimeRange(new DateTime(2024, 1, 1), new DateTime(2024, 3, 31));
			// A caller's period gives an inclusive Between whose end runs to the last second of
			// its end day.
			Assert.Equal("[DueDateTime] Between(#2024-01-01#, #2024-03-31 23:59:59#)",
				Criteria(new SimpleCondition("Issue.DueDate", "in", new Period(Periods.InPeriod, 3))));
			// ut keeps only the period's upper bound, and si keeps only its lower bound.
			Assert.Equal("[DueDateTime] <= #2024-03-31 23:59:59# And [DueDateTime] >= #2024-01-01#",
				Criteria(new SimpleCondition("Issue.DueDate", "ut", new Period(Periods.InPeriod, 3)) & new SimpleCondition("Issue.DueDate", "si", new Period(Periods.InPeriod, 3))));
		}

		[Fact]
		public void LookupConditionsWithTokens()
		{
			Assert.Equal("[Department.ID] = 5", Criteria(new SimpleCondition("Issue.DepartmentID", "eq", 5)));
			// Through Session, Token.Me becomes 42 and Token.MyDepartment becomes 7.
			Assert.Equal("[AssignedTo.ID] = 42 And [Department.ID] = 7",
				Criteria(new SimpleCondition("Issue.AssignedToID", "eq", (int)Token.Me) & new SimpleCondition("Issue.DepartmentID", "eq", (int)Token.MyDepartment)));
			// A flat lookup that is not within an item.
			Assert.Equal("[Department.ID] <> 5", Criteria(new SimpleCondition("Issue.DepartmentID", Operator.NotWithin, 5)));
		}

		[Fact]
		public void HierarchicalLookupWithinAnItem()
		{
			// in on a hierarchical lookup matches the item itself or anything whose calculated
			// path lies below the item's path, which LocationHelper gives as Sites\North for item
			// 7.
			Assert.Equal(@"[Location.ID] = 7 Or [Location.CalculatedPath] Like 'Sites\North\%'",
				Criteria(new SimpleCondition("Issue.LocationID", "in", 7)));
			Assert.Equal(@"Not ([Location.ID] = 7 Or [Location.CalculatedPath] Like 'Sites\North\%')",
				Criteria(new SimpleCondition("Issue.LocationID", "ni", 7)));
			// The token of the root condition is the user's department.
			Assert.Equal(@"[Location.ID] = 7 Or [Location.CalculatedPath] Like 'Sites\North\%'",
				Criteria(new SimpleCondition("Issue.LocationID", "in", (int)Token.MyDepartment)));
			// A field of managed list 3: outside the item is outside the list or outside the item's tree.
			mLookups.Types["Issue.LocationID/3"] = DataType.HierarchicalLookup;
			// The List column name comes from LocationHelper.GetReferenceListFieldName and the id
			// 3 from the path's suffix. The within test is the same as for the plain field.
			Assert.Equal(@"Not ([LocationID/3.List.ID] = 3) Or Not ([LocationID/3.ID] = 7 Or [LocationID/3.CalculatedPath] Like 'Sites\North\%')",
				Criteria(new SimpleCondition("Issue.LocationID/3", "ni", 7)));
		}

		[Fact]
		public void DateDifferenceAndEmptyHierarchy()
		{
			// A DATEDIFF template, with its fields after the pipes, becomes DateDiffDay over the
			// two date columns.
			Assert.Equal("DateDiffDay([StartDateTime], [EndDateTime]) > 5",
				Criteria(new SimpleCondition("DATEDIFF(d, {0},{1})|Issue.StartDate|Issue.EndDate", "gt", 5)));
			// Null checks on a hierarchical lookup test the reference itself rather than its ID.
			Assert.Equal("[Location] Is Null", Criteria(new SimpleCondition("Issue.LocationID", Operator.Null)));
			Assert.Equal("Not ([Location] Is Null)", Criteria(new SimpleCondition("Issue.LocationID", Operator.NotNull)));
		}

		[Fact]
		public void NegatedCompoundsKeepTheirMeaning()
		{
			SimpleCondition count = new SimpleCondition("Issue.Count", "eq", 1), title = new SimpleCondition("Issue.Title", "eq", "x");
			// ! pushes the negation into each member and flips Or to And.
			Assert.Equal("[Count] <> 1 And [Title] <> 'x'", Criteria(!(count | title)));
			// Nand and Nor instead keep a single Not around the whole group.
			Assert.Equal("Not ([Count] = 1 And [Title] = 'x')", Criteria(new CompoundCondition(count, title) { Junction = Junction.Nand }));
			Assert.Equal("Not ([Count] = 1 Or [Title] = 'x')", Criteria(new CompoundCondition(count, title) { Junction = Junction.Nor }));
			// NotNull on a text field becomes not equal to the empty string.
			Assert.Equal("Not ([Title] = '')", Criteria(new SimpleCondition("Issue.Title", Operator.NotNull)));
		}

		[Fact]
		public void TranslationLeavesTheCallersConditionsAlone()
		{
			// After translation the caller's condition still holds Token.Me and DataType.Default,
			// so tokens and types are resolved without changing it.
			SimpleCondition me = new SimpleCondition("Issue.AssignedToID", "eq", (int)Token.Me);
			Condition both = me & new SimpleCondition("Issue.Title", "eq", "x");
			Criteria(both);
			Assert.Equal((int)Token.Me, me.Values[0]);
			Assert.Equal(DataType.Default, me.DataType);
		}

		[Fact]
		public void HooksRenamePathsGroupCollectionsAndSupplyValues()
		{
			mLookups.Types["Issue.Owner"] = DataType.String;
			// The hooks last until the translator is disposed, which the using block bounds.
			using (IssuePaths paths = new IssuePaths())
			{
				paths.HookTranslator();
				Assert.Equal("[OwnerPerson.Name] = 'Ann'", Criteria(new SimpleCondition("Issue.Owner", "eq", "@me")));
				// Conditions on the same collection share one bracketed subquery.
				Assert.Equal("[Actions][[Title] = 'a' And [Summary] Like '%b%']",
					Criteria(new SimpleCondition("Actions.Title", "eq", "a") & new SimpleCondition("Actions.Summary", "co", "b")));
				Assert.Equal("Not [Actions][[Title] = 'a' And [Summary] Like '%b%']",
					Criteria(new CompoundCondition(new SimpleCondition("Actions.Title", "eq", "a"), new SimpleCondition("Actions.Summary", "co", "b")) { Junction = Junction.Nand }));
				// Names qualified with the context group the same way.
				Assert.Equal("[Actions][[Title] = 'a' And [Summary] Like '%b%']",
					Criteria(new SimpleCondition("Issue.Actions.Title", "eq", "a") & new SimpleCondition("Issue.Actions.Summary", "co", "b")));
				// Each term of a "contains" on a collection is a condition on any of its items.
				Assert.Equal("[Actions][[Title] = 'rust'] And [Actions][[Title] = 'dent']", Criteria(new SimpleCondition("Actions.Title", "co", "\"rust\" \"dent\"")));
				// A multi-word contains on a collection is not merged with the other Actions
				// condition. Each word, and the other condition, gets its own subquery.
				Assert.Equal("([Actions][[Title] = 'rust'] And [Actions][[Title] = 'dent']) And [Actions][[Summary] = 'b']",
					Criteria(new SimpleCondition("Issue.Actions.Title", "co", "\"rust\" \"dent\"") & new SimpleCondition("Issue.Actions.Summary", "eq", "b")));
			}
			// Disposed, the translator's hooks are gone.
			Assert.Equal("[Owner] = 'x'", Criteria(new SimpleCondition("Issue.Owner", "eq", "x")));
		}

		[Fact]
		public void CollectionGroupingTranslatesEachConditionOnce()
		{
			// All with NotEmpty is expected to become a Count() > 0 term placed before the grouped
			// Actions conditions.
			SimpleCondition notEmpty = new SimpleCondition("Actions.ID", Operator.NotEmpty) { Quantifier = Quantifier.All };
			// Notes has no collection path in IssuePaths.
			SimpleCondition otherEmpty = new SimpleCondition("Notes.ID", Operator.Null);
			Condition nested = new SimpleCondition("Issue.Count", "eq", 1) | new SimpleCondition("Issue.Count", "eq", 2);
			using (IssuePaths paths = new IssuePaths())
			{
				paths.HookTranslator();
				string text = Criteria(new Conjunction(new SimpleCondition("Actions.Title", "eq", "a"), new SimpleCondition("Actions.Summary", "co", "b"), notEmpty, otherEmpty, nested));
				Assert.StartsWith("([Actions][].Count() > 0 And [Actions][[Title] = 'a' And [Summary] Like '%b%']) And ", text);
				// NotEmpty adds no empty-collection term.
				Assert.DoesNotContain("[Actions][].Count() = 0", text);
				Assert.EndsWith(" And ([Count] = 1 Or [Count] = 2)", text);
				// The split gives two parts, so [Count] = 1 appears exactly once and the nested Or
				// is not translated twice.
				Assert.Equal(2, text.Split(new[] { "[Count] = 1" }, StringSplitOptions.None).Length);
			}
		}
	}
}
