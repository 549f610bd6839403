/*
 * Builds a two-table model in QueryBuilder, with Person.DepartmentID as a foreign key to
 * Department, and runs SelectQuery against a Database. One test checks a joined, filtered, ordered
 * and aliased result. The other checks the single-column error table returned when the statement
 * fails.
 */
using System.Data;
using System.Linq;
using Alsavia.SQL;
using Alsavia.SQL.Elements;
using Alsavia.SQL.Elements.Terms;
using Xunit;

namespace SqlServer.Tests
{
    public class QueryTests
    {
        private static QueryBuilder NewQueryBuilder()
        {
            var queryBuilder = new QueryBuilder();
            queryBuilder.AddTable("Department", "ID", "Name").AddPrimaryKey("ID");
            var person = queryBuilder.AddTable("Person", "ID", "Name", "DepartmentID");
            person.AddPrimaryKey("ID");
            // This foreign key is what lets paths such as "Person.Department.Name" go from Person
            // to Department.
            person.AddForeignKey("Department", "DepartmentID");
            return queryBuilder;
        }

        [Fact]
        public void QueryOverTheDatabase_FillsTheDataTable()
        {
            using (var database = new Database(
                "CREATE TABLE Department (ID int, Name nvarchar(50))",
                "CREATE TABLE Person (ID int, Name nvarchar(50), DepartmentID int)",
                "INSERT INTO Department VALUES (1, 'Quality'), (2, 'Sales')",
                "INSERT INTO Person VALUES (1, 'Cy', 1), (2, 'Bob', 2), (3, 'Ann', 1)"))
            {
                var query = new SelectQuery(NewQueryBuilder());
                query.SelectPath("Person.Name", "Person.Department.Name");
                // Person.ID becomes the third column and is named Number.
                query.SelectAs(query["Person.ID"], "Number");
                // Keeps only people in Quality: Cy (1) and Ann (3).
                query.Where = new Expression(query["Person.Department.Name"], Operator.Equal, "Quality");
                query.OrderBy("Person.Name");

                var table = query.GetDataTable(database.ConnectionString);

                // Rows are flattened one after another. Ordered by name, Ann comes before Cy,
                // giving name, department and number for each.
                Assert.Equal(new[] { "Ann", "Quality", "3", "Cy", "Quality", "1" },
                    table.Rows.Cast<DataRow>().SelectMany(row => row.ItemArray).Select(value => value.ToString()));
                Assert.Equal("Number", table.Columns[2].ColumnName);
            }
        }

        [Fact]
        public void FailingStatement_GivesTheSqlExceptionTable()
        {
            // The database has no Person table, so the statement fails when it runs.
            using (var database = new Database("CREATE TABLE Department (ID int, Name nvarchar(50))"))
            {
                var query = new SelectQuery(NewQueryBuilder());
                query.SelectPath("Person.Name");

                var table = query.GetDataTable(database.ConnectionString);

                // The failure comes back as a table with one "SQL Exception" column. Its first row
                // follows the Msg, Level, State, Line pattern, and the test expects two rows in
                // all.
                Assert.Equal("SQL Exception", table.Columns.Cast<DataColumn>().Single().ColumnName);
                Assert.Matches(@"^Msg \d+, Level \d+, State \d+, Line \d+: .", (string)table.Rows[0][0]);
                Assert.Equal(2, table.Rows.Count);
            }
        }
    }
}
