using System;
using System.Collections.Generic;
using System.Linq;
using Alsavia.SQL.Metadata;

namespace Alsavia.SQL.Elements.Terms
{
    /// <summary>Represents a column reference for an object of type Source.</summary>
    public class ColumnTerm : Term
    {
        /// <summary>The namespace prefix used for XML child Columns.</summary>
        private const string XmlNamespacePrefix = "NS";

        /// <summary>Makes a new ColumnTerm.</summary>
        /// <param name="source">The Source of this ColumnTerm.</param>
        /// <param name="columnName">The name of the column.</param>
        public ColumnTerm(Source source, string columnName)
        {
            Source = source;
            ColumnName = columnName;
        }

        /// <summary>Gets a display string that can be used as a caption for this ColumnTerm.</summary>
        public string Caption
        {
            get { return QueryBuilder.GetCaption(this); }
        }

        /// <summary>Gets the column associated with this term.</summary>
        public Column Column
        {
            get { return Table[ColumnKey]; }
        }

        /// <summary>Gets the Key, given the column name, into the Columns array of the Table referenced by the Element's Source property.</summary>
        public string ColumnKey
        {
            get
            {
                // A name that is not a key is matched against ColumnName; failing that, the name
                // itself is returned and the Column lookup may find nothing.
                if (!Table.Columns.ContainsKey(ColumnName))
                    foreach (string key in Table.ColumnKeys)
                        if (Table[key].ColumnName == ColumnName)
                            return key;
                return ColumnName;
            }
        }

        /// <summary>Gets or sets the name of the column domain.</summary>
        public string ColumnName { get; private set; }

        /// <summary>Gets the DataKind of the associated Column.</summary>
        public override OblaVo.Utilities.DataKind DataKind { get { return Column.DataKind; } }

        /// <summary>Gets a value indicating whether the returned ColumnTerm is an XML child Column.</summary>
        public bool HasParentColumn { get { return Column != null && Column.HasParentColumn; } }

        /// <summary>The path flagging this column as a multi-column reference field.</summary>
        public bool IsMultiColumnReferenceField
        {
            // Fixed names pick out the one XML parent whose children are stored as named Column
            // nodes instead of namespaced elements.
            get { return Column.ParentKey == "AdditionalColumns" && Column.TableName == "ReferenceListItem"; }
        }

        /// <summary>Gets database path for the table reference by this ColumnTerm.</summary>
        public string Path { get { return QueryBuilder.MakePath(Source.TablePath, ColumnKey); } }

        /// <summary>Gets the QueryBuilder unique to this term used in writing its ToSQL method.</summary>
        public override QueryBuilder QueryBuilder { get { return Source.QueryBuilder; } }

        /// <summary>Gets or sets the source.</summary>
        public Source Source { get; set; }

        /// <summary>The SQL data type of this ColumnTerm.</summary>
        public string SqlType
        {
            get { return Column.SqlType; }
        }

        /// <summary>Gets the Table referenced by this ColumnTerm.</summary>
        public Table Table
        {
            get { return Source.Table; }
        }

        /// <summary>Gets the table alias to which this ColumnTerm's Source refers in the FROM clause of the QueryBuilder that ToSQL was called on it.</summary>
        public string TableAlias { get { return Source.TableAlias; } }

        /// <summary>Whether this intermediate value is active in some AnchorTerm's path.</summary>
        public bool UsesRecursion
        {
            get { return QueryBuilder.ColumnUsesRecursion(this); }
        }

        /// <summary>Compares column names and Sources.</summary>
        public override bool Equals(object obj)
        {
            ColumnTerm term = obj as ColumnTerm;
            return term != null ? term.Source == Source && term.ColumnName == ColumnName : base.Equals(obj);
        }

        /// <summary>Gets the hash code for reference in tables.</summary>
        public override int GetHashCode()
        {
            // Uses the same two fields as Equals, so equal terms hash equal; throws if Source or
            // ColumnName is null.
            return Source.GetHashCode() ^ ColumnName.GetHashCode();
        }

        /// <summary>Returns the WITH items necessary to support this column term. For columns with ParentColumns this
        /// returns the XmlNamespaces object associated with the parent, and has no effect for regular relational Column.
        /// This method may add an XmlNamespace item to the collection.
        /// </summary>
        protected internal override void GetWithItems(List<WithItem> withItems)
        {
            if (!HasParentColumn)
                return;

            // Search for an existing XmlNamespace item. If one exists, do nothing.
            foreach (XmlNamespace xmlNamespace in withItems.OfType<XmlNamespace>())
            {
                // One prefix is shared by all child columns in a query, so the first namespace
                // item added wins even if parents differ.
                if (xmlNamespace.Prefix == XmlNamespacePrefix)
                    return;
            }

            // We can only make an XmlNamespace object if there is an associated namespace name.
            if (Column.ParentColumn.XmlNamespace != null && Column.ParentColumn.XmlNamespace != string.Empty)
                withItems.Add(new XmlNamespace(XmlNamespacePrefix, Column.ParentColumn.XmlNamespace));
        }

        /// <summary>Gets the SQL serialization of this ColumnTerm.</summary>
        protected override SqlBuilder Write(SqlBuilder s)
        {
            // For XML children this is the parent column holding the document, which is what the
            // alias is qualified with.
            string childColumnName = HasParentColumn ? Column.ParentColumn.ColumnName : ColumnName;
            if (HasParentColumn && !IsMultiColumnReferenceField)
            {
                s.AddRes("ColumnTermFormat", TableAlias, childColumnName);
                // Example: child "Age" of type int gives .value('/NS:Age[1]/NS:Value[1]','int').
                s.Add(".value").Add("('/{0}:{1}[1]/{0}:Value[1]','{2}')", XmlNamespacePrefix, ColumnName, SqlType);
            }
            else if (HasParentColumn && IsMultiColumnReferenceField)
            {
                // The exist test comes before the value read so rows lacking this named column are
                // filtered out; ColumnName goes into the XPath string with its quotes and ampersands
                // as entity references, and its apostrophes doubled for the SQL string around it.
                string name = ColumnName.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("'", "''");
                s.Add(TableAlias + ".[AdditionalColumns].exist('/AdditionalData/Column[@name=\"{0}\"]') = 1", name);
                s.Add(" AND ");
                s.AddRes("ColumnTermFormat", TableAlias, childColumnName);
                s.Add(".value").Add("('data((/AdditionalData/Column[@name=\"{0}\"]/Value)[1])','{1}')", name, SqlType);
            }
            else
                s.AddRes("ColumnTermFormat", TableAlias, childColumnName);
            return s;
        }
    }
}
