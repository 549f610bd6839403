/*
 * Checks what MetadataBase reads from a database whose sys catalogue views are built as ordinary
 * tables filled with fixed rows. It checks the tables and views, columns, nullability, primary and
 * foreign keys, xml columns, and the union that counts rows referring to given ids. Both tests go
 * through Model, which exposes the protected InitTables and GetUnionRefCheck.
 */
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Alsavia.SQL.Elements.Terms;
using Alsavia.SQL.Metadata;
using OblaVo.Utilities;
using Xunit;

namespace SqlServer.Tests
{
    public class MetadataTests
    {
        private class Model : MetadataBase
        {
            public void Load(string connectionString)
            {
                using (var connection = new SqlConnection(connectionString))
                {
                    connection.Open();
                    // With IncludeDynamicColumns the first test expects elements of an xml
                    // column's schema to appear as columns of the table, such as Due under Notes.
                    InitTables(connection, MetadataOptions.IncludeDynamicColumns);
                }
            }

            public Union RefCheck(string targetEntityName, params int[] ids)
            {
                return GetUnionRefCheck(targetEntityName, ids);
            }
        }

        // Department (1) and Person (2) with a view PersonName (3); Person.DepartmentID refers to
        // Department.ID. The catalogue may name more.
        private static Database NewDatabase(params string[] catalogue)
        {
            // In the fixed catalogue, sys.types maps 56 to int and 231 to nvarchar. The foreign
            // key row 4 links parent object 2 column 3 (Person.DepartmentID) to referenced object
            // 1 column 1 (Department.ID).
            return new Database(new[] {
                "CREATE TABLE Department (ID int, Name nvarchar(50))",
                "CREATE TABLE Person (ID int, Name nvarchar(50), DepartmentID int)",
                "INSERT INTO Department VALUES (1, 'Quality'), (2, 'Sales')",
                "INSERT INTO Person VALUES (1, 'Cy', 1), (2, 'Bob', 2), (3, 'Ann', 1)",
                "CREATE TABLE sys.tables (object_id int, name nvarchar(128))",
                "CREATE TABLE sys.views (object_id int, name nvarchar(128))",
                "CREATE TABLE sys.columns (object_id int, column_id int, name nvarchar(128), user_type_id int, max_length smallint, precision tinyint, scale tinyint, is_nullable bit, xml_collection_id int)",
                "CREATE TABLE sys.types (user_type_id int, name nvarchar(128))",
                "CREATE TABLE sys.indexes (object_id int, index_id int, name nvarchar(128), is_primary_key bit)",
                "CREATE TABLE sys.index_columns (object_id int, index_id int, column_id int)",
                "CREATE TABLE sys.foreign_keys (object_id int, name nvarchar(128), parent_object_id int, referenced_object_id int)",
                "CREATE TABLE sys.foreign_key_columns (constraint_object_id int, parent_object_id int, parent_column_id int, referenced_object_id int, referenced_column_id int)",
                "INSERT INTO sys.tables VALUES (1, 'Department'), (2, 'Person')",
                "INSERT INTO sys.views VALUES (3, 'PersonName')",
                "INSERT INTO sys.types VALUES (56, 'int'), (231, 'nvarchar')",
                "INSERT INTO sys.columns VALUES (1, 1, 'ID', 56, 4, 10, 0, 0, 0), (1, 2, 'Name', 231, 100, 0, 0, 1, 0), " +
                "(2, 1, 'ID', 56, 4, 10, 0, 0, 0), (2, 2, 'Name', 231, 100, 0, 0, 1, 0), (2, 3, 'DepartmentID', 56, 4, 10, 0, 1, 0), " +
                "(3, 1, 'Name', 231, 100, 0, 0, 1, 0)",
                "INSERT INTO sys.indexes VALUES (1, 1, 'PK_Department', 1), (2, 1, 'PK_Person', 1), (2, 2, 'IX_Person_Name', 0)",
                "INSERT INTO sys.index_columns VALUES (1, 1, 1), (2, 1, 1), (2, 2, 2)",
                "INSERT INTO sys.foreign_keys VALUES (4, 'FK_Person_Department', 2, 1)",
                "INSERT INTO sys.foreign_key_columns VALUES (4, 2, 3, 1, 1)" }.Concat(catalogue).ToArray());
        }

        [Fact]
        public void InitTables_ReadsTablesColumnsAndKeysFromTheCatalogue()
        {
            // Department.Notes is xml of the schema collection Notes, whose schema has an element Due.
            using (var database = NewDatabase(
                "INSERT INTO sys.types VALUES (241, 'xml')",
                "INSERT INTO sys.columns VALUES (1, 3, 'Notes', 241, -1, 0, 0, 1, 7)",
                "CREATE TABLE sys.schemas (schema_id int, name nvarchar(128))",
                "CREATE TABLE sys.xml_schema_collections (xml_collection_id int, schema_id int, name nvarchar(128))",
                "CREATE TABLE sys.xml_schema_namespaces (xml_collection_id int, name nvarchar(128), definition nvarchar)",
                "INSERT INTO sys.schemas VALUES (1, 'dbo')",
                "INSERT INTO sys.xml_schema_collections VALUES (7, 1, 'Notes')",
                "INSERT INTO sys.xml_schema_namespaces VALUES (7, 'urn:notes', '<xsd:schema xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"urn:notes\">" +
                "<xsd:element name=\"Due\"><xsd:complexType><xsd:sequence><xsd:element name=\"Value\" type=\"xsd:dateTime\" nillable=\"true\" /></xsd:sequence></xsd:complexType></xsd:element></xsd:schema>')"))
            {
                var model = new Model();
                model.Load(database.ConnectionString);

                // The view PersonName is listed along with the two tables.
                Assert.Equal(new[] { "Department", "Person", "PersonName" }, model.TableKeys);
                var department = model.Tables["Department"];
                // Keys come out sorted by name, not by column_id: Department's columns were ID,
                // Name, Notes plus Due from the schema, and the expected order is Due, ID, Name,
                // Notes.
                Assert.Equal(new[] { "Due", "ID", "Name", "Notes" }, department.ColumnKeys);
                // The namespace comes from the name of the xml_schema_namespaces row, and Due's
                // DataKind of DateTime matches the xsd:dateTime type of its Value child.
                Assert.Equal("urn:notes", department["Notes"].XmlNamespace);
                Assert.Equal("Notes", department["Due"].ParentKey);
                Assert.Equal(DataKind.DateTime, department["Due"].DataKind);
                var person = model.Tables["Person"];
                Assert.Equal(new[] { "DepartmentID", "ID", "Name" }, person.ColumnKeys);
                Assert.Equal("nvarchar", person["Name"].SqlType);
                // Nullability follows is_nullable: 1 for Name, 0 for ID.
                Assert.True(person["Name"].IsNullable);
                Assert.False(person["ID"].IsNullable);
                // Only PK_Person has is_primary_key set, so the primary key is ID alone, and
                // IX_Person_Name is ignored here. The view has no index rows, so its key is empty.
                Assert.Equal("ID", person.PrimaryKey.Cast<string>().Single());
                Assert.Empty(model.Tables["PersonName"].PrimaryKey);
                // The single foreign key of Person points to Department through DepartmentID.
                // Department has none of its own, since the key that refers to it belongs to
                // Person.
                var foreignKey = person.ForeignKeys.Single();
                Assert.Equal("Department", foreignKey.TableKey);
                Assert.Equal(new[] { "DepartmentID" }, foreignKey.ColumnNames);
                Assert.Empty(model.Tables["Department"].ForeignKeys);
            }
        }

        [Fact]
        public void ReferenceCheckUnion_RunCountsTheRowsThatReferToTheIds()
        {
            using (var database = NewDatabase())
            {
                var model = new Model();
                model.Load(database.ConnectionString);

                // For Department id 1 only Person refers to it, through DepartmentID. Cy and Ann
                // have DepartmentID 1, so the union returns one row, Person with a count of 2.
                var table = model.RefCheck("Department", 1).GetDataTable(database.ConnectionString);

                var row = table.Rows.Cast<DataRow>().Single();
                Assert.Equal("Person", row["Entity"]);
                // Convert.ToInt32 accepts whatever numeric type the count column comes back as.
                Assert.Equal(2, System.Convert.ToInt32(row["ReferenceCount"]));
                // No table refers to Person, and the test expects null rather than an empty union.
                Assert.Null(model.RefCheck("Person", 1));
            }
        }
    }
}
