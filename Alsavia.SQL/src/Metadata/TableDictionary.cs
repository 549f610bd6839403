using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Alsavia.SQL.Metadata
{
    //  A TableDictionary serves as a shortcut for retrieving metadata
    //  about a given table, such as whether a given column is defined
    //  as an PrimaryKey or a ForeignKey.
    public class TableDictionary : SortedDictionary<string, Table>, IXmlSerializable
    {
        public Table AddNewTable(string tableKey, string tableName, params string[] columnNames)
        {
			Contract.Requires(tableKey != null);
			Contract.Requires(tableName != null);
			Contract.Requires(columnNames != null);

            Table table = new Table(tableName, columnNames);

            this.AddTable(tableKey, table);
            return table;
        }

        internal void AddTable(string tableKey, Table table)
        {
			Contract.Requires(tableKey != null);
			Contract.Requires(table != null);

            // Owner is set before adding so EntityName and FindKey work at once; a duplicate key
            // makes Add throw after Owner is already set.
            table.Owner = this;
            this.Add(tableKey, table);
        }

        //  In some cases, this function has to be used because the tables key in the TableDictionary
        //  isn't the same as its name.
        public Table FindTableByTableName(string tableName)
        {
			Contract.Requires(tableName != null);

			foreach (var table in this.Values)
			{
			    if (table.TableName == tableName)
			    {
			        return table;
			    }
			}

			Contract.Assume(false);// no table of that name -- shouldn't get here

            return null;
        }

        //  Transposition function: given a table, return its key:
        public string GetKey(Table table)
        {
			Contract.Requires(table != null);

			foreach (string tableKey in this.Keys)
			{
				// Matches the table itself, so two entries sharing a TableName each give their own
				// key.
				if (this[tableKey] == table)
				{
					return tableKey;
				}
			}

            // An empty string means the table is not in this dictionary.
            return string.Empty;
        }

        //  Transposition function: Change the key to a given table:
        public void SetKey(Table table, string newKey)
        {
			Contract.Requires(table != null);
			Contract.Requires(newKey != null);

            string oldKey = this.GetKey(table);

            if (oldKey != newKey)
            {
                // Remove then Add keeps the same Table instance; if newKey already exists, Add
                // throws after the old entry is gone.
                this.Remove(oldKey);
                this.Add(newKey, table);
            }
        }

        //  Required by the IXmlSerializable interface:
        public XmlSchema GetSchema()
        {
            return null;
        }

        //  Required by the IXmlSerializable interface:
        public void ReadXml(XmlReader reader)
        {
			Contract.Requires(reader != null);
			
            XmlSerializer keySerializer = GetKeySerializer();
            XmlSerializer tableSerializer = GetTableSerializer();

            // The first Read moves past the wrapper element's start tag before the dictionary
            // element is read.
            reader.Read();
            // An empty dictionary is written as <dictionary />, which has no closing tag of its own.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement(@"dictionary");

            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement(@"item");

                reader.ReadStartElement(@"key");
                string tableKey = (string)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement(@"value");
                Table table = (Table)tableSerializer.Deserialize(reader);
                // Deserialized columns lose their owner link, so it is restored before the table
                // is added.
                table.Columns.Owner = table;
                this.AddTable(tableKey, table);
                reader.ReadEndElement();

                reader.ReadEndElement();
            }

            if (!isEmpty)
                reader.ReadEndElement();

            // The second ReadEndElement closes the wrapper element entered by the first Read.
            reader.ReadEndElement();
        }

        //  Required by the IXmlSerializable interface:
        public void WriteXml(XmlWriter writer)
        {
			Contract.Requires(writer != null);

            XmlSerializer keySerializer = GetKeySerializer();
            XmlSerializer tableSerializer = GetTableSerializer();

            writer.WriteStartElement(@"dictionary");

            // Keys are written in sorted order because this is a SortedDictionary; ReadXml
            // restores them through AddTable.
            foreach (string tableKey in this.Keys)
            {
                writer.WriteStartElement(@"item");

                writer.WriteStartElement(@"key");
                keySerializer.Serialize(writer, tableKey);
                writer.WriteEndElement();

                writer.WriteStartElement(@"value");
                tableSerializer.Serialize(writer, this[tableKey]);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
        
        private static XmlSerializer GetKeySerializer()
        {
            return new XmlSerializer(typeof(string));
        }
        private static XmlSerializer mTableSerializer;
        private static XmlSerializer GetTableSerializer()
        {
            // ForeignKey is listed as an extra type so the serializer handles the ForeignKeys
            // list. A serializer made with extra types is not cached by the framework, so it is
            // made once.
            return mTableSerializer ?? (mTableSerializer = new XmlSerializer(
                typeof(Table),
                new Type[] {
                    typeof(ForeignKey)
                }
            ));
        }
    }
}
