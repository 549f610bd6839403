/*
 * Checks the condition model apart from criteria translation: display text, evaluation against a
 * row of values, and persistence. Conditions are combined with &, | and !. They are then rendered
 * with ToString or evaluated with Evaluate over an IDictionary keyed by field path. The round-trip
 * test saves one nested tree through XML, a binary stream and Clone, and checks that each copy
 * keeps its types, data types, periods, times and quantifiers. The last test does the same for a
 * field list and a single field.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using OblaVo.Metadata;
using OblaVo.QueryBuilder;
using OblaVo.Utilities;
using Xunit;

namespace OblaVo.Filters.Conditions.Tests
{
	public class ConditionTests
	{
		/// <summary>
		/// Used for captions by the display test. The evaluation and persistence tests never set
		/// it.
		/// </summary>
		private readonly IssueLookupValues mLookups = new IssueLookupValues();

		[Fact]
		public void DisplayTextOfConditionsAndTheirNegations()
		{
			// Department key 5 shows as Quality through IssueLookupValues.GetValueCaption. Title
			// gets no caption there, yet it still shows as Title.
			SimpleCondition title = new SimpleCondition("Issue.Title", "co", "foo"), department = new SimpleCondition("Issue.DepartmentID", "eq", 5);
			Condition both = title & department;
			both.LookupValues = mLookups;
			Assert.Equal("Title co foo AND Department eq Quality", both.ToString());
			// Negation follows De Morgan's laws: AND becomes OR, co flips to nc and eq flips to
			// ne.
			Condition negation = !both;
			negation.LookupValues = mLookups;
			Assert.Equal("Title nc foo OR Department ne Quality", negation.ToString());
			// Combining a compound leaves it as it was.
			Condition more = both & new SimpleCondition("Issue.Count", "gt", 2);
			// Quality still shows although the new compound was never given LookupValues directly.
			Assert.Equal("Title co foo AND Department eq Quality AND Count gt 2", more.ToString());
			Assert.Equal("Title co foo AND Department eq Quality", both.ToString());
			// A Nand compound is shown as NOT around its AND text.
			Assert.Equal("NOT(Title co foo AND Department eq Quality)", new CompoundCondition(title, department) { Junction = Junction.Nand, LookupValues = mLookups }.ToString());
			// No lookups are set here, yet the text reads DueDate, and the period shows by its
			// name.
			Assert.Equal("DueDate in This month", new SimpleCondition("Issue.DueDate", "in", Period.ThisMonth).ToString());
			Assert.Equal("not less than", new Verb(DataType.Integer, Operator.NotLessThan).Caption);
			Assert.Equal("", Words.Say(Junction.Nand, TextCase.Upper));
		}

		[Fact]
		public void EvaluateAgainstARow()
		{
			// Title contains foo and Count 3 is above 2. Cost is stored as a double.
			IDictionary row = new Hashtable { { "Issue.Title", "foo bar" }, { "Issue.Count", 3 }, { "Issue.Cost", 2.45 }, { "Issue.DueDate", DateTime.Today } };
			Assert.True((new SimpleCondition("Issue.Title", "co", "foo") & new SimpleCondition("Issue.Count", "gt", 2)).Evaluate(row));
			// Both parts fail: the title has no baz, and 3 is not below 2.
			Assert.False((new SimpleCondition("Issue.Title", "co", "baz") | new SimpleCondition("Issue.Count", "lt", 2)).Evaluate(row));
			// A one-member Nand negates Count eq 3. That condition holds, so the result is false.
			Assert.False(new CompoundCondition(new SimpleCondition("Issue.Count", "eq", 3)) { Junction = Junction.Nand }.Evaluate(row));
			Assert.True(new SimpleCondition("Issue.DueDate", "in", Period.ThisMonth).Evaluate(row));
			Assert.False(new SimpleCondition("Issue.DueDate", "in", Period.LastYear).Evaluate(row));
			// ut with Today still holds at nine in the morning, so the upper bound must cover the
			// whole day rather than stop at midnight.
			Assert.True(new SimpleCondition("Issue.DueDate", "ut", Period.Today).Evaluate(new Hashtable { { "Issue.DueDate", DateTime.Today.AddHours(9) } }));
		}

		[Fact]
		public void EvaluateKeepsFractionsAndNumericRanges()
		{
			IDictionary row = new Hashtable { { "Issue.Count", 7 }, { "Issue.Cost", 2.45 } };
			// Cost 2.45 against 2.4 holds only if the values are compared as fractions; truncating
			// both to 2 would make it fail.
			Assert.True(new SimpleCondition("Issue.Cost", "gt", 2.4).Evaluate(row));
			// Count 7 lies outside 1 to 5, so bt fails and nb holds.
			Assert.False(new SimpleCondition("Issue.Count", "bt", 1, 5).Evaluate(row));
			Assert.True(new SimpleCondition("Issue.Count", "nb", 1, 5).Evaluate(row));
			// bt includes its lower bound: 7 is between 7 and 9.
			Assert.True(new SimpleCondition("Issue.Count", "bt", 7, 9).Evaluate(row));
		}

		/// <summary>
		/// A tree holding each part that must survive persistence: an explicit Lookup data type, a
		/// custom period with value 7, a timestamp with a time of day, a negation and a Some
		/// quantifier.
		/// </summary>
		private static Condition Tree()
		{
			return new Conjunction(
				new SimpleCondition(DataType.Lookup, "Issue.DepartmentID", Operator.EqualTo, 5),
				new SimpleCondition("Issue.DueDate", "in", new Period(Periods.LastEra, 7)) | new SimpleCondition("Issue.DueDate", "lt", new DateTime(2024, 3, 1, 9, 30, 0)),
				!new SimpleCondition("Issue.Cost", "gt", 2.5),
				new SimpleCondition("Issue.Title", "eq", "a") { Quantifier = Quantifier.Some });
		}

		[Fact]
		public void XmlAndBinaryRoundTripsKeepTheTree()
		{
			Condition tree = Tree();
			Condition fromXml, fromBinary;
			using (MemoryStream stream = new MemoryStream())
			{
				tree.SaveAsXml(stream);
				stream.Position = 0;
				fromXml = Condition.FromXml(stream);
			}
			using (MemoryStream stream = new MemoryStream())
			{
				tree.SaveToStream(stream);
				stream.Position = 0;
				fromBinary = Condition.FromStream(stream);
			}
			// Besides the text, each copy is checked for values that ToString may not show, such
			// as the explicit data type and the period's value.
			foreach (Condition copy in new[] { fromXml, fromBinary, tree.Clone() })
			{
				Assert.IsType<Conjunction>(copy);
				Assert.Equal(tree.ToString(), copy.ToString());
				CompoundCondition compound = (CompoundCondition)copy;
				Assert.Equal(DataType.Lookup, ((SimpleCondition)compound[0]).DataType);
				// The period is the first member of the Or compound at index 1.
				Period period = (Period)((SimpleCondition)((CompoundCondition)compound[1])[0]).Values[0];
				Assert.Equal(Periods.LastEra, period.Periods);
				Assert.Equal(7, period.ValueA);
				Assert.Equal(new DateTime(2024, 3, 1, 9, 30, 0), ((SimpleCondition)((CompoundCondition)compound[1])[1]).Values[0]);
				Assert.Equal(Quantifier.Some, ((SimpleCondition)compound[3]).Quantifier);
			}
			using (MemoryStream stream = new MemoryStream())
			{
				tree.SaveAsXml(stream);
				stream.Position = 0;
				// A saved Conjunction read back through SimpleCondition.FromXml gives null rather
				// than a condition of the wrong type.
				Assert.Null(SimpleCondition.FromXml(stream));
			}
			// A stream of another type is refused before that type is made.
			using (MemoryStream stream = new MemoryStream())
			{
				new BinaryFormatter().Serialize(stream, new Hashtable { { "Issue.Title", "a" } });
				stream.Position = 0;
				Assert.Throws<SerializationException>(() => Condition.FromStream(stream));
			}
		}

		[Fact]
		public void FieldCollectionRoundTripsAndFieldClone()
		{
			// A sum of the rounded cost, aliased Total and limited to the top 5. SetFormat and
			// SetTop return the field, so the calls chain.
			Field total = new Field("Issue.Cost", "Total", Summary.Sum).SetFormat("dbo.Round({0})").SetTop(5);
			// A path followed by an Order becomes a grouped, ordered first field.
			FieldCollection fields = new FieldCollection("Issue.DepartmentID", Order.Ascending, total);
			Assert.Equal("Issue.DepartmentID +Group +Order:Ascending", fields[0].ToString());
			Assert.True(fields.Grouped);

			FieldCollection fromXml, fromBinary;
			using (MemoryStream stream = new MemoryStream())
			{
				fields.SaveAsXml(stream);
				stream.Position = 0;
				fromXml = FieldCollection.FromXml(stream);
			}
			using (MemoryStream stream = new MemoryStream())
			{
				fields.SaveToStream(stream);
				stream.Position = 0;
				fromBinary = FieldCollection.FromStream(stream);
			}
			foreach (FieldCollection copy in new[] { fromXml, fromBinary })
			{
				Assert.Equal(2, copy.Count);
				Assert.Equal(fields[0].ToString(), copy[0].ToString());
				// The format wraps the path first, and the summary then wraps the format.
				Assert.Equal("Sum(dbo.Round(Issue.Cost)) Alias 'Total'", copy[1].ToString());
				Assert.Equal(5, copy[1].Top);
			}
			Field clone = total.Clone();
			Assert.Equal(total.ToString(), clone.ToString());
			Assert.Equal(5, clone.Top);
		}
	}
}
