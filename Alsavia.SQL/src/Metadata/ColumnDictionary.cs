using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;

namespace Alsavia.SQL.Metadata
{

    /// <summary>A keyed collection of Column and utility methods for use in modifying Table elements.
    /// This collection is sorted by its keys, each one corresponding to a PropertyName in a Table.
    /// </summary>
    [Serializable()]
    public class ColumnDictionary : SortedDictionary<string, Column>, IXmlSerializable
    {
        /// <summary>Create a new ColumnDictionary.</summary>
        public ColumnDictionary() : this(null) { }

        /// <summary>Create a new ColumnDictionary in the specified Table.</summary>
        public ColumnDictionary(Table owner) { Owner = owner; }

        /// <summary>The parent Table for a given ColumnDictionary.</summary>
        [XmlIgnore]
        internal Table Owner { get; set; }

        /// <summary>Used when deserializing columns.</summary>
        internal void AddColumn(string propertyName, Column column)
        {
            // Key and PropertyName are kept equal here; every insertion that goes through this
            // method keeps them in step.
            column.PropertyName = propertyName;
            column.Owner = this;
            Add(propertyName, column);
        }

        /// <summary>Returns an instance of the first Column in a ColumnDictionary to have the specified column name,
        /// or null if no match is found.
        /// </summary>
        /// <remarks>This method is needed because the ColumnDictionary is keyed by propertyName.</remarks>
        public Column FindColumnByColumnName(string columnName)
        {
            // Linear scan in key order; with duplicate column names the one whose property name
            // sorts first is returned.
            foreach (Column column in Values)
            {
                if (column.ColumnName == columnName)
                    return column;
            }
            return null;
        }

        /// <summary>Used to update a property name on a column, re-keying the Column under its new property name.
        /// </summary>
        internal void SetPropertyName(string oldPropertyName, string newPropertyName)
        {
            // Throws if oldPropertyName is absent; if newPropertyName already exists the column
            // has already been removed when Add throws.
            Column column = this[oldPropertyName];
            this.Remove(oldPropertyName);
            this.AddColumn(newPropertyName, column);
        }

        /// <summary>Returns null; no schema is provided.</summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>Reads the keyed Columns from XML.</summary>
        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = GetKeySerializer();
            XmlSerializer columnSerializer = GetColumnSerializer();

            // Steps past the wrapper element of this dictionary before reading the "dictionary"
            // element that WriteXml writes inside it.
            reader.Read();

            // An empty dictionary is written as <dictionary />, which has no closing tag of its own.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement("dictionary");
            // Each item is key then value; the loop stops at the closing tag of "dictionary", or of
            // the wrapper after an empty one, so an empty dictionary reads no items.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                string key = (string)keySerializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                Column column = (Column)columnSerializer.Deserialize(reader);
                // Deserialized columns get their PropertyName and Owner from the key here, since
                // both are excluded from the Column XML.
                AddColumn(key, column);
                reader.ReadEndElement();

                reader.ReadEndElement();
            }
            if (!isEmpty)
                reader.ReadEndElement();

            // Consumes the end tag of the wrapper, leaving the reader after this dictionary as
            // IXmlSerializable requires.
            reader.ReadEndElement();
        }

        /// <summary>Writes the keyed Columns as XML.</summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = GetKeySerializer();
            XmlSerializer columnSerializer = GetColumnSerializer();

            writer.WriteStartElement("dictionary");
            // Keys come out sorted, so the output order is stable however the columns were added.
            foreach (string key in Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                columnSerializer.Serialize(writer, this[key]);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private static XmlSerializer GetKeySerializer()
        {
            return new XmlSerializer(typeof(string));
        }

        private static XmlSerializer GetColumnSerializer()
        {
            return new XmlSerializer(typeof(Column));
        }
    }
}
