/*
 * Checks the table metadata model in three ways. A fixed model of three related tables is saved to
 * XML and loaded into a fresh instance. Tables are rekeyed when an entity name changes. The model
 * writes a union query that counts, per referencing table, the rows that point at given ids. Each
 * test builds its own model through NewModel, so no state is shared between tests.
 */
using System;
using System.Linq;
using Alsavia.SQL.Elements.Terms;
using Alsavia.SQL.Metadata;
using OblaVo.Utilities;
using Xunit;

namespace Alsavia.SQL.Tests
{
    public class MetadataTests
    {
        /// <summary>
        /// Subclass only to reach GetUnionRefCheck from the tests; it adds no state of its own.
        /// </summary>
        private class Model : MetadataBase
        {
            public Union RefCheck(string targetEntityName, params int[] ids)
            {
                return GetUnionRefCheck(targetEntityName, ids);
            }
        }

        /// <summary>
        /// Customer gets an xml column. Order refers to Customer through a plain foreign key under
        /// a different source name. Tag refers to Customer through a multi-select column, and Tag's
        /// source name has a schema part.
        /// </summary>
        private static Model NewModel()
        {
            var model = new Model();
            var customer = model.Tables.AddNewTable("Customer", "Customer", "ID", "Name");
            customer.AddPrimaryKey("ID");
            customer.AddNewColumn("Notes", "xml", true, -1, 0, 0).XmlNamespace = "urn:notes";
            var order = model.Tables.AddNewTable("Order", "Orders", "ID", "CustomerID");
            order.AddForeignKey("Customer", "CustomerID");
            // A second namespace under the same prefix.
            order.AddNewColumn("Notes", "xml", true, -1, 0, 0).XmlNamespace = "urn:orders";
            var tag = model.Tables.AddNewTable("Tag", "dbo.Tag", "ID", "Customers");
            tag.AddForeignKey("Customer", "Customers");
            tag["Customers"].IsMultiSelect = true;
            return model;
        }

        [Fact]
        public void ModelSavedAsXml_LoadsBackTheSame()
        {
            var model = NewModel();
            model.Tables["Customer"]["Name"].DataKind = DataKind.NumberWithCurrency;
            model.Tables.AddNewTable("Empty", "Empty");

            // The dynamic assembly count is taken after this first load, so only the repeat load
            // below is measured.
            var loaded = new Model { AsXml = model.AsXml };
            // Saving and loading again makes no new serializer code.
            int generated = AppDomain.CurrentDomain.GetAssemblies().Count(assembly => assembly.IsDynamic);
            loaded.AsXml = model.AsXml;
            Assert.Equal(generated, AppDomain.CurrentDomain.GetAssemblies().Count(assembly => assembly.IsDynamic));

            // Keys come back in name order, not in the order the tables were added: Empty, which
            // was added last, is second.
            Assert.Equal(new[] { "Customer", "Empty", "Order", "Tag" }, loaded.TableKeys);
            Assert.Equal(new[] { "ID", "Name", "Notes" }, loaded.Tables["Customer"].ColumnKeys);
            Assert.Empty(loaded.Tables["Empty"].ColumnKeys);
            Assert.Equal("ID", loaded.Tables["Customer"].PrimaryKey.Cast<string>().Single());
            Assert.Equal("urn:notes", loaded.Tables["Customer"]["Notes"].XmlNamespace);
            Assert.Equal(DataKind.NumberWithCurrency, loaded.Tables["Customer"]["Name"].DataKind);
            Assert.Equal("Name", loaded.Tables["Customer"]["Name"].Caption);
            var foreignKey = loaded.Tables["Tag"].ForeignKeys.Single();
            Assert.Equal("Customer", foreignKey.TableKey);
            Assert.Equal(new[] { "Customers" }, foreignKey.ColumnNames);
            // After loading, the reference resolves to the loaded Customer instance itself, not to
            // an equal copy.
            Assert.Same(loaded.Tables["Customer"], loaded.Tables["Tag"]["Customers"].ReferenceTable);
            Assert.Equal(model.AsXml, loaded.AsXml);
            // A model with no tables also survives the round trip.
            Assert.Empty(new Model { AsXml = new Model().AsXml }.TableKeys);
        }

        [Fact]
        public void EntityName_IsTheKeyOfThatTable()
        {
            var model = NewModel();
            // Client is a second table over the same Customer source, so the keys show that
            // renaming touches only the table it is called on.
            model.Tables.AddNewTable("Client", "Customer", "ID");
            var customer = model.Tables["Customer"];
            Assert.Equal("Customer", customer.EntityName);
            customer.EntityName = "Buyer";
            // The renamed table moves to its new key, and the list stays in name order.
            Assert.Equal(new[] { "Buyer", "Client", "Order", "Tag" }, model.TableKeys);
            Assert.Same(customer, model.Tables["Buyer"]);
        }

        [Fact]
        public void ReferenceCheckUnion_CountsTheRowsThatReferToTheIds()
        {
            // Order's plain key gives an IN list of the ids. Tag's multi-select column gets one
            // LIKE pattern per id, joined by OR. The WITH lists only urn:notes, since Order's
            // urn:orders shares its prefix.
            Assert.Equal(
                "WITH\n" +
                "  XMLNAMESPACES\n" +
                "  (\n" +
                "    'urn:notes' AS NS\n" +
                "  )\n" +
                "SELECT ALL\n" +
                "  'Order' AS [Entity],\n" +
                "  COUNT(*) AS [ReferenceCount]\n" +
                "FROM\n" +
                "  [Orders] N1\n" +
                "WHERE\n" +
                "  N1.[CustomerID] IN (1, 2)\n" +
                "UNION ALL\n" +
                "SELECT ALL\n" +
                "  'Tag' AS [Entity],\n" +
                "  COUNT(*) AS [ReferenceCount]\n" +
                "FROM\n" +
                "  [dbo].[Tag] N2\n" +
                "WHERE\n" +
                "  N2.[Customers] LIKE '%1%' OR\n" +
                "  (N2.[Customers] LIKE '%2%')\n",
                NewModel().RefCheck("Customer", 1, 2).ToSQL("\n", ' ', 2));
        }
    }
}
