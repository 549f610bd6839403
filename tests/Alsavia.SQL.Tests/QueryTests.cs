/*
 * Tests the SQL query builder. Tables and keys are declared on a QueryBuilder, SelectQuery and
 * Union objects are built from paths over them, and the resulting text is compared exactly. Other
 * tests cover operator bracketing and negation, culture-independent constants, in-memory
 * evaluation, undo and redo, the function catalogue and the data kind helpers. Each test makes its
 * own builder, so aliases such as N1 start afresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Alsavia.SQL;
using Alsavia.SQL.Elements;
using Alsavia.SQL.Elements.Terms;
using OblaVo.Utilities;
using Xunit;

namespace Alsavia.SQL.Tests
{
    public class QueryTests
    {
        /// <summary>
        /// Two tables linked by Order.CustomerID, the base for the path and join tests below.
        /// </summary>
        private static QueryBuilder NewQueryBuilder()
        {
            var queryBuilder = new QueryBuilder();
            var customer = queryBuilder.AddTable("Customer", "ID", "Name", "Country");
            customer.AddPrimaryKey("ID");
            customer["Country"].SqlType = "nvarchar";
            var order = queryBuilder.AddTable("Order", "ID", "CustomerID", "Total");
            order.AddPrimaryKey("ID");
            order["Total"].SqlType = "float";
            order.AddForeignKey("Customer", "CustomerID");
            return queryBuilder;
        }

        /// <summary>
        /// Writes with newline breaks and two-space indents, the layout that every expected string
        /// below uses.
        /// </summary>
        private static string Sql(Element element)
        {
            return element.ToSQL("\n", ' ', 2);
        }

        [Fact]
        public void UnionOfSelectsWithCteJoinsAndClauses_WritesTheSql()
        {
            var queryBuilder = NewQueryBuilder();
            var union = new Union(queryBuilder);
            // Made with the union as its parent, then used only as the body of the BigOrder CTE,
            // whose column list renames its two outputs.
            var big = new SelectQuery(queryBuilder, union);
            big.Select(big["Order.Total"], big["Order.ID"]);
            big.Where = big["Order.Total"] >= 1000.0;
            union.WithClause.Add(new CommonTableExpression(false, big, "BigOrder", "Total", "OrderID"));

            var first = new SelectQuery(queryBuilder, union);
            first.SelectPath("Customer.Name");
            first.SelectAs(Aggregate.Sum(first["Customer.Order.Total"]), "Total");
            // C# binds & tighter than |, so this is A OR (B AND NOT C). The output keeps that
            // grouping, brackets only the negated term and flips LIKE to NOT LIKE. It writes
            // StartingWith A_ as LIKE 'A[_]%', so the underscore is matched literally.
            first.Where = new Expression(Operator.Between, first["Customer.Order.Total"], 10.0, 20.0)
                | new Expression(first["Customer.Country"], Operator.Equal, "NL") & !new Expression(first["Customer.Name"], Operator.StartingWith, "A_");
            first.GroupBy("Customer.Name");
            first.Having = Aggregate.Count(Term.Star) > 1;
            first.OrderBy("Customer.Name");
            union.Add(first);
            var second = new SelectQuery(queryBuilder, union);
            // BigOrder, declared in the union's WITH, serves as a path root here and is written as
            // the source [BigOrder].
            second.Select(second["BigOrder.OrderID"], second["BigOrder.Total"]);
            union.Add(second);

            Assert.Equal(
                "WITH\n" +
                "  BigOrder (Total, OrderID)\n" +
                "  AS (SELECT ALL\n" +
                "    N1.[Total] AS [C1],\n" +
                "    N1.[ID] AS [C2]\n" +
                "  FROM\n" +
                "    [Order] N1\n" +
                "  WHERE\n" +
                "    N1.[Total] >= 1000\n" +
                "  )\n" +
                "SELECT ALL\n" +
                "  N3.[Name] AS [C3],\n" +
                "  SUM(N4.[Total]) AS [Total]\n" +
                "FROM\n" +
                "  [Customer] N3 INNER JOIN \n" +
                "  [Order] N4 ON N4.[CustomerID] = N3.[ID]\n" +
                "WHERE\n" +
                "  N4.[Total] BETWEEN 10 AND 20 OR\n" +
                "  N3.[Country] = 'NL' AND\n" +
                "  (N3.[Name] NOT LIKE 'A[_]%')\n" +
                "GROUP BY\n" +
                "  N3.[Name]\n" +
                "HAVING\n" +
                "  COUNT(*) > 1\n" +
                "ORDER BY\n" +
                "  N3.[Name] ASC\n" +
                "UNION ALL\n" +
                "SELECT ALL\n" +
                "  N2.[OrderID] AS [C4],\n" +
                "  N2.[Total] AS [C5]\n" +
                "FROM\n" +
                "  [BigOrder] N2\n",
                Sql(union));

            // A CTE in a member's WITH is written once, in the union's WITH, after later edits too.
            var cheap = new SelectQuery(queryBuilder, union);
            cheap.Select(cheap["Order.ID"]);
            // The CTE is added to a member after the union was already written, and another edit
            // follows. This checks the single WITH against later edits.
            second.WithClause.Add(new CommonTableExpression(false, cheap, "CheapOrder", "OrderID"));
            second.OrderBy("BigOrder.Total");
            // One match each means that CheapOrder is not written again inside the member and that
            // the member adds no WITH of its own.
            Assert.Single(Regex.Matches(Sql(union), "CheapOrder"));
            Assert.Single(Regex.Matches(Sql(union), "WITH"));
        }

        [Fact]
        public void Operands_AreBracketedByPrecedenceAndAssociativity()
        {
            // Doubles convert to Term implicitly, so the operators below build expression trees
            // rather than numbers.
            Term one = 1.0, two = 2.0, three = 3.0;
            // Brackets appear only where needed: the right operand of -, an operand of * that
            // binds looser, and | over +. A right operand of + is flattened because + is
            // associative.
            Assert.Equal("1 - 2 - 3", Sql(one - two - three));
            Assert.Equal("1 - (2 - 3)", Sql(one - (two - three)));
            Assert.Equal("1 + 2 + 3", Sql(one + (two + three)));
            Assert.Equal("(1 + 2) * 3", Sql((one + two) * three));
            Assert.Equal("1 + 2 * 3", Sql(one + two * three));
            Assert.Equal("1 | (2 + 3)", Sql(new Expression(one, Operator.BitwiseOr, two + three)));
            Assert.Equal("- (1 + 2)", Sql(new Expression(Operator.Negative, one + two)));
            // NOT brackets the whole conjunction, and the AND still breaks the line, with no
            // indent at this level.
            Assert.Equal("NOT (1 < 2 AND\n2 > 3)", Sql(!(one < two & two > three)));
        }

        [Fact]
        public void Constants_AreWrittenAsTheServerReadsThemUnderAnyCulture()
        {
            // fi-FI writes decimals with a comma, so a culture-bound format would give 2,5. The
            // culture is restored in finally so that later code on this thread is not affected.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("fi-FI");
            try
            {
                Assert.Equal("2.5", Sql(new Constant(2.5)));
                // Dates go out as a quoted yyyyMMdd HH:mm:ss literal.
                Assert.Equal("'20240105 13:45:00'", Sql(new Constant(new DateTime(2024, 1, 5, 13, 45, 0))));
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MissingTerms_AreWrittenAsNullOrAsTheNameAlone()
        {
            var query = new SelectQuery(NewQueryBuilder());
            // A null term is written as NULL. A CTE with a null query is written as its name and
            // column list alone, with no AS part.
            query.SelectAs(null, "Nothing");
            query.WithClause.Add(new CommonTableExpression(false, null, "Ids", "ID"));
            var sql = Sql(query);
            Assert.StartsWith("WITH\n  Ids (ID)\n", sql);
            Assert.EndsWith("SELECT ALL\n  NULL AS [Nothing]\n", sql);
        }

        [Fact]
        public void AdditionalColumnName_StaysInsideItsLiterals()
        {
            var queryBuilder = new QueryBuilder();
            var item = queryBuilder.AddTable("ReferenceListItem", "ID", "AdditionalColumns");
            // ParentKey places this column inside the AdditionalColumns xml column. Its name holds
            // an apostrophe and double quotes, to test both escapes.
            item.AddNewColumn("Buyer's \"code\"", "nvarchar", true, 50, 0, 0).ParentKey = "AdditionalColumns";
            var query = new SelectQuery(queryBuilder);
            // The name sits in an XPath string inside a SQL string. Double quotes become &quot;
            // for the XPath literal, and the apostrophe is doubled for the SQL literal, so Buyer's
            // becomes Buyer''s.
            Assert.Equal(
                "N1.[AdditionalColumns].exist('/AdditionalData/Column[@name=\"Buyer''s &quot;code&quot;\"]') = 1 AND " +
                "N1.[AdditionalColumns].value('data((/AdditionalData/Column[@name=\"Buyer''s &quot;code&quot;\"]/Value)[1])','nvarchar')",
                Sql(query["ReferenceListItem.Buyer's \"code\""]));
        }

        [Fact]
        public void Paths_ReuseSourcesAndJoinOverKeysInBothDirections()
        {
            var query = new SelectQuery(NewQueryBuilder());
            // Both CustomerID paths go through the one joined Customer source N2 rather than
            // joining twice, and the join sits inside the single FROM item.
            query.Select(query["Order.Total"], query["Order.CustomerID.Name"], query["Order.CustomerID.Country"]);
            Assert.Equal(1, query.FromClause.Count);
            Assert.Contains("FROM\n  [Order] N1 INNER JOIN \n  [Customer] N2 ON N2.[ID] = N1.[CustomerID]\n", Sql(query));

            // With '/' as the path separator, dotted table names such as sys.indexes are single
            // path steps. A dotted name is written as separate bracketed parts.
            var queryBuilder = new QueryBuilder('/');
            queryBuilder.AddTable("sys.indexes", "name", "index_id", "object_id").AddPrimaryKey("index_id", "object_id");
            queryBuilder.AddTable("sys.index_columns", "index_id", "object_id", "column_id").AddForeignKey("sys.indexes", "index_id", "object_id");
            var keys = new SelectQuery(queryBuilder);
            // The key is declared on index_columns toward indexes, so this path walks it
            // backwards. Both key columns are joined, ANDed together.
            keys.Select(keys["sys.indexes/name"], keys["sys.indexes/sys.index_columns/column_id"]);
            Assert.Contains("[sys].[indexes] N1 INNER JOIN \n  [sys].[index_columns] N2 ON N2.[index_id] = N1.[index_id] AND\n  N2.[object_id] = N1.[object_id]\n", Sql(keys));
        }

        [Fact]
        public void Negation_FlipsNegatableOperators()
        {
            var query = new SelectQuery(NewQueryBuilder());
            var total = query["Order.Total"];
            // Each negatable comparison is replaced by its opposite rather than wrapped in NOT.
            Assert.Equal("N1.[Total] <> 1", Sql(!new Expression(total, Operator.Equal, 1)));
            Assert.Equal("N1.[Total] <= 1", Sql(!(total > 1)));
            Assert.Equal("N1.[Total] NOT IN (1, 2)", Sql(!new Expression(total, Operator.In, Function.List(new[] { 1, 2 }))));
            Assert.Equal("N1.[Total] NOT BETWEEN 1 AND 2", Sql(!new Expression(Operator.Between, total, 1, 2)));
            Assert.Equal("N1.[Total] IS NOT NULL", Sql(!new Expression(Operator.Null, total)));
            // Two negations cancel. An OR is not rewritten but wrapped in NOT (...).
            Assert.Equal("N1.[Total] > 1", Sql(!!(total > 1)));
            Assert.Equal("NOT (N1.[Total] > 1 OR\nN1.[Total] < 0)", Sql(!(total > 1 | total < 0)));
            // Since ThisYear, negated, becomes a less-than against the first day of the current
            // year, written as yyyyMMdd. The expected text is built from today's year so that it
            // keeps matching.
            Assert.Equal(string.Format("N1.[Total] < '{0}0101'", DateTime.Today.Year), Sql(!new Expression(total, Operator.Since, Period.ThisYear)));
        }

        private class WithinAsInBuilder : QueryBuilder
        {
            /// <summary>
            /// Rewrites Within as In on the same two operands, so the test can see that writing
            /// goes through the builder's override.
            /// </summary>
            protected override Expression NormWithin(Expression expression)
            {
                return new Expression(expression[0], Operator.In, expression[1]);
            }
        }

        [Fact]
        public void Within_IsNormedByTheBuilder()
        {
            var queryBuilder = new WithinAsInBuilder();
            queryBuilder.AddTable("Order", "ID", "CategoryID");
            var query = new SelectQuery(queryBuilder);
            Assert.Equal("N1.[CategoryID] IN (1, 2)", Sql(new Expression(query["Order.CategoryID"], Operator.Within, Function.List(new[] { 1, 2 }))));
        }

        [Fact]
        public void UndoAndRedo_StepThroughTheEdits()
        {
            var queryBuilder = NewQueryBuilder();
            var query = new SelectQuery(queryBuilder);
            // steps[i] holds the SQL after i edits; step 0 is the empty query.
            var steps = new List<string> { Sql(query) };
            query.SelectPath("Order.CustomerID.Name", "Order.Total");
            steps.Add(Sql(query));
            query.Where = query["Order.Total"] > 10;
            steps.Add(Sql(query));
            query.Where = query["Order.Total"] < 5;
            steps.Add(Sql(query));
            query.OrderBy("Order.Total");
            steps.Add(Sql(query));
            // A failing path still closes its group, so undo goes on working.
            Assert.Throws<KeyNotFoundException>(() => query.SelectPath("Order.Missing"));
            // This first Undo takes back only the failed call's group, which changed nothing, so
            // the SQL still matches step 4.
            queryBuilder.Undo();
            Assert.Equal(steps[4], Sql(query));
            for (int i = 3; i >= 0; i--)
            {
                queryBuilder.Undo();
                Assert.Equal(steps[i], Sql(query));
            }
            Assert.False(queryBuilder.CanUndo);
            for (int i = 1; i <= 4; i++)
            {
                queryBuilder.Redo();
                Assert.Equal(steps[i], Sql(query));
            }

            // Adding a member to a union is one undoable edit as well.
            var union = new Union(queryBuilder);
            union.Add(new SelectQuery(queryBuilder, union));
            queryBuilder.Undo();
            Assert.True(union.IsEmpty);
            queryBuilder.Redo();
            Assert.False(union.IsEmpty);
        }

        [Fact]
        public void Evaluate_ComputesExpressionsAndFunctionsLikeTheServer()
        {
            var query = new SelectQuery(NewQueryBuilder());
            // Values are looked up by column name alone, so Order.Total and
            // Order.CustomerID.Country both read from here.
            var values = new Dictionary<string, object> { { "Total", 10.0 }, { "Country", "NL" } };
            Assert.Equal(18.5, (query["Order.Total"] * 2.0 - 1.5).Evaluate(values));
            Assert.Equal("NL-1", (query["Order.CustomerID.Country"] + "-" + "1").Evaluate(values));
            // Positions are 1-based. Substring from 2 for 3 of abcdef gives bcd. CharIndex finds b
            // at 2, or at 4 when starting at 3, and returns 0 when the text is absent, always as a
            // long.
            Assert.Equal("bcd", Function.Substring("abcdef", 2, 3).Evaluate(values));
            Assert.Equal(2L, Function.CharIndex("b", "abcb").Evaluate(values));
            Assert.Equal(4L, Function.CharIndex("b", "abcb", 3).Evaluate(values));
            Assert.Equal(0L, Function.CharIndex("z", "abc").Evaluate(values));
            // Stuff removes 3 characters from position 2 (bcd) and inserts ijklmn there, giving a
            // + ijklmn + ef.
            Assert.Equal("aijklmnef", Function.Stuff("abcdef", 2, 3, "ijklmn").Evaluate(values));
            // 2.5 rounds away from zero to 3, not to the even 2 that Math.Round gives by default.
            Assert.Equal(3.0, Function.Round(2.5, 0).Evaluate(values));
            // A length past the end returns the whole string rather than failing.
            Assert.Equal("abc", Function.Left("abc", 5).Evaluate(values));
            Assert.Equal("abc", Function.Right("abc", 5).Evaluate(values));
            // That day is a Saturday, which counts as day 7 with Sunday as day 1.
            Assert.Equal(7, Function.DatePart(Datepart.weekday, new DateTime(2024, 1, 6)).Evaluate(values));
            // The clock is read before and after the call, so the result must fall between the two
            // readings.
            var now = DateTime.Now;
            Assert.InRange((DateTime)Function.GetDate().Evaluate(values), now, DateTime.Now);
            var utcNow = DateTime.UtcNow;
            Assert.InRange((DateTime)Function.GetUtcDate().Evaluate(values), utcNow, DateTime.UtcNow);
        }

        [Fact]
        public void FunctionCatalogue_ListsFactoriesWithTheirCategoryAndKind()
        {
            // In a new domain, where no aggregate has been used yet.
            var domain = AppDomain.CreateDomain("Catalogue", null, AppDomain.CurrentDomain.SetupInformation);
            // The callback runs in the new domain, whose statics are its own, and hands the
            // category keys back through SetData.
            domain.DoCallBack(() => AppDomain.CurrentDomain.SetData("Categories", Function.Categories.Keys.ToArray()));
            // Aggregate must be listed even though no aggregate ran in that domain, so the
            // catalogue does not depend on earlier use.
            Assert.Contains(FunctionCategory.Aggregate, (FunctionCategory[])domain.GetData("Categories"));
            AppDomain.Unload(domain);
            var substring = Function.Categories[FunctionCategory.String].Single(m => m.Name == "Substring");
            // With SigFlags.Params, the signature lists each parameter with its type and name.
            Assert.Equal("Substring (Term expression, Term start, Term length)", Function.GetSig(substring, SigFlags.Params));
            Assert.Equal(FunctionCategory.Mathematical, Function.Round(2.5, 0).Category);
            Assert.Equal(DataKind.Number, Function.Round(2.5, 0).DataKind);
            Assert.Equal(DataKind.Integral, Aggregate.Count(Term.Star).DataKind);
            Assert.Equal(FunctionCategory.Unknown, Function.List(new[] { 1, 2 }).Category);
            Assert.Equal(DataKind.Unknown, Function.List(new[] { 1, 2 }).DataKind);
            Assert.Equal("OBJECTPROPERTY(OBJECT_ID('dbo.Book'), 'IsUserTable')", Sql(Function.ObjectProperty(Function.ObjectID("dbo.Book"), ObjectProperty.IsUserTable)));
        }

        [Fact]
        public void DataKinds_WrittenUnderOneNameAreReadUnderItsSynonyms()
        {
            // Maps kinds to server type names and to .NET types, and tells which kinds are
            // lookups.
            Assert.Equal("bit", DataKind.Boolean.ToSqlType());
            Assert.Equal("nvarchar", DataKind.String.ToSqlType());
            Assert.Equal(typeof(double), Utils.ToDataType(DataKind.Float));
            Assert.True(DataKind.ListUCase.IsLookup());
            Assert.True(DataKind.LookupHier.IsLookup());
            Assert.False(DataKind.AlphaNumeric.IsLookup());
        }

        private class KeptLogger : Loggers.StringsLogger
        {
            /// <summary>
            /// Exposes the collected Strings as an array so that Assert.Equal can compare them.
            /// </summary>
            public string[] Messages { get { return Strings.Cast<string>().ToArray(); } }
        }

        [Fact]
        public void Logger_KeepsEachFormattedMessage()
        {
            var logger = new KeptLogger();
            // Arguments are formatted into the message; a call without arguments keeps the text as
            // given.
            logger.Log("{0} rows from {1}", 3, "Order");
            logger.Log("done");
            Assert.Equal(new[] { "3 rows from Order", "done" }, logger.Messages);
        }
    }
}
