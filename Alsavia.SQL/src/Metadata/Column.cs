using System;
using Microsoft.SqlServer.Server;
using System.Xml.Serialization;
using OblaVo.Utilities;
using System.ComponentModel;

namespace Alsavia.SQL.Metadata
{
    /// <summary>
    /// Respresents a table column in a database structure.
    /// </summary>
    [Serializable()]
    public class Column
    {
        /// <summary>
        /// Starts as empty rather than null, so HasParentColumn is false for a new Column and reads
        /// as false after a load that omits the attribute.
        /// </summary>
        private string mParentKey = string.Empty;

        /// <summary>Create a new Column.</summary>
        public Column()
            : this(string.Empty)
        {
        }

        /// <summary>Create a new Column.</summary>
        /// <param name="columnName">The name of the column in the database.</param>
        public Column(string columnName)
            : this(columnName, string.Empty, true, 0, 0, 0)
        {
        }

        /// <summary>Create a new Column.</summary>
        /// <param name="columnName">The name of the column in the database.</param>
        /// <param name="sqlType">The data type used to store this column in the database.</param>
        /// <param name="isNullable">True iff the column is nullable.</param>
        /// <param name="maxLength">The maximum data capacity for this column.</param>
        /// <param name="precision">The maximum number of significant digits for this column.</param>
        /// <param name="scale">The precision of data stored in this column.</param>
        public Column(string columnName, string sqlType, bool isNullable, int maxLength, int precision, int scale)
        {
            // PropertyName starts equal to ColumnName, so Caption falls back to the column name
            // until a dictionary key or caption is set.
            ColumnName = PropertyName = columnName;
            SqlType = sqlType;
            IsNullable = isNullable;
            MaxLength = maxLength;
            Precision = precision;
            Scale = scale;
        }

        /// <summary>Whether or not this Column has been archived.</summary>
        [DefaultValue(false), XmlAttribute()]
        public bool Archived
        {
            // Flag-backed properties all share the single ColumnFlags value, which is not written
            // to XML itself; each flag persists through its own bool attribute.
            get { return GetColumnFlag(ColumnFlags.Archived); }
            set { SetColumnFlag(ColumnFlags.Archived, value); }
        }

        /// <summary>This is the displayed name of a Column (defaults to PropertyName).</summary>
        [Description("This is the displayed name of a Column (defaults to PropertyName)."), XmlIgnore]
        public string Caption
        {
            // Only a non-empty override wins; an empty override means "use PropertyName".
            get { return !string.IsNullOrEmpty(CaptionOverride) ? CaptionOverride : PropertyName; }
            // Setting the caption to the current PropertyName stores empty, so the caption keeps
            // following later renames instead of freezing a copy.
            set { CaptionOverride = value != PropertyName ? value : string.Empty; }
        }

        /// <summary>This overrides the Column.Caption value if specified.</summary>
        [Browsable(false), XmlAttribute("Caption")]
        public string CaptionOverride { get; set; }

        /// <summary>The Category associated with a Column.</summary>
        [Description("The Category associated with a Column."), XmlAttribute()]
        public string Category { get; set; }

        /// <summary>The name of a Column in the database schema.</summary>
        [Description("The name of a Column in the database schema."), XmlAttribute()]
        public string ColumnName { get; set; }

        /// <summary>The property flags associated with a Column.</summary>
        [DefaultValue(ColumnFlags.None), Description("The property flags associated with a Column."), XmlIgnore]
        public ColumnFlags ColumnFlags { get; private set; }

        /// <summary>A server-independent enumeration describing the kind of data stored in a Column.</summary>
        [XmlIgnore, Description("A server-independent enumeration describing the kind of data stored in a Column.")]
        public DataKind DataKind
        {
            // DataKind.Empty marks "no override", so the computed default is returned and stays
            // live as SqlType or foreign keys change.
            get { return DataKindOverride == DataKind.Empty ? DefaultDataKind : DataKindOverride; }
            // Assigning the current default clears the override, so only real deviations are
            // written to XML.
            set { DataKindOverride = value != DefaultDataKind ? value : DataKind.Empty; }
        }

        /// <summary>This overrides the Column.DataKind value if specified.</summary>
        [Browsable(false), DefaultValue(DataKind.Empty), XmlAttribute("DataKind")]
        public DataKind DataKindOverride { get; set; }

        /// <summary>Automatically generated DataKind value based on other properties.</summary>
        [Browsable(false)]
        public DataKind DefaultDataKind
        {
            get
            {
                // Read once because ReferenceTable scans every foreign key of the Table on each
                // access.
                Table reference = ReferenceTable;
                if (reference != null)
                {
                    // A reference column maps to one of four kinds: hierarchical or not, crossed
                    // with single or multi select.
                    if (!reference.IsHierarchical)
                        return IsMultiSelect ? DataKind.MultiSelectReference : DataKind.SingleSelectReference;
                    else
                        return IsMultiSelect ? DataKind.MultiAddressableSelect : DataKind.SingleAddressableSelect;
                }
                // Without a foreign key reference, the kind comes from the server type name alone.
                return Utils.GetDefaultDataKind(SqlType);
            }
        }

        /// <summary>True iff this Column is the child of an XML Column.</summary>
        public bool HasParentColumn { get { return ParentKey != string.Empty; } }

        /// <summary>Whether or not this Column contains confidential data.</summary>
        [DefaultValue(false), XmlAttribute()]
        public bool IsConfidential
        {
            get { return GetColumnFlag(ColumnFlags.IsConfidential); }
            set { SetColumnFlag(ColumnFlags.IsConfidential, value); }
        }

        /// <summary>True iff this Column is part of a ForeignKey in its Table.</summary>
        [Browsable(false)]
        public bool IsForeignKeyColumn
        {
            get
            {
                // Needs a Table; a Column that is not in a ColumnDictionary with an owner throws
                // here.
                foreach (ForeignKey key in Table.ForeignKeys)
                    if (key.ColumnNames.Contains(ColumnName))
                        return true;
                return false;
            }
        }

        /// <summary>Whether or not this Column is the MatchingField of its Table.</summary>
        [DefaultValue(false), XmlAttribute()]
        public bool IsMatchingField
        {
            get { return GetColumnFlag(ColumnFlags.IsMatchingField); }
            set { SetColumnFlag(ColumnFlags.IsMatchingField, value); }
        }

        /// <summary>If true, then this Column is provided as a multi-select interface.</summary>
        [DefaultValue(false), XmlAttribute()]
        public bool IsMultiSelect
        {
            get { return GetColumnFlag(ColumnFlags.IsMultiSelect); }
            set { SetColumnFlag(ColumnFlags.IsMultiSelect, value); }
        }

        /// <summary>True if and only if a Column can be null.</summary>
        [DefaultValue(true), Description("True if and only if a Column can be null."), XmlAttribute()]
        public bool IsNullable { get; set; }

        /// <summary>True iff this Column is part of its Table's PrimaryKey.</summary>
        [Browsable(false)]
        public bool IsPrimaryKeyColumn { get { return Table.PrimaryKey.Contains(ColumnName); } }

        /// <summary>Whether this Column's value should be included in end-user "summaries" of its Table.</summary>
        [DefaultValue(false), XmlAttribute()]
        public bool IsSummaryField
        {
            get { return GetColumnFlag(ColumnFlags.IsSummaryField); }
            set { SetColumnFlag(ColumnFlags.IsSummaryField, value); }
        }

        /// <summary>A Column's ort int value.</summary>
        [DefaultValue(0), XmlAttribute()]
        public int ListID { get; set; }

        /// <summary>If a Column is a list, this string represents a delimited list of its items.</summary>
        [XmlIgnore]
        public string ListItems { get; set; }

        /// <summary>The data capacity of a Column.</summary>
        [DefaultValue(0), Description("The data capacity of a Column."), XmlAttribute()]
        public int MaxLength { get; set; }

        /// <summary>Whether this Column is hidden from users outside the office.</summary>
        [DefaultValue(false), XmlAttribute()]
        public bool OfficeUseOnly
        {
            get { return GetColumnFlag(ColumnFlags.OfficeUseOnly); }
            set { SetColumnFlag(ColumnFlags.OfficeUseOnly, value); }
        }

        /// <summary>The owning ColumnDictionary of a Column.</summary>
        [XmlIgnore]
        internal ColumnDictionary Owner { get; set; }

        /// <summary>If HasParentColumn is true, then this is referrent parent Column.</summary>
        [Browsable(false)]
        public Column ParentColumn { get { return HasParentColumn ? Table[ParentKey] : null; } }

        /// <summary>The Key value within a Column's Owner (ColumnDictionary), selecting its ParentColumn, if any.
        /// Applicable only to children of an XML Column.
        /// </summary>
        [Description("The Key value within a Column's Owner (ColumnDictionary), selecting its ParentColumn, if any. Applicable only to children of an XML Column."), XmlAttribute()]
        public string ParentKey
        {
            get { return mParentKey; }
            set { mParentKey = value; }
        }

        /// <summary>A server-specific measure related to the format of data stored in a Column.</summary>
        [DefaultValue(0), Description("A server-specific measure related to the format of data stored in a Column."), XmlIgnore]
        public int Precision { get; set; }

        /// <summary>The name of the business object property primarily associated with a Column.</summary>
        [Description("The name of the business object property primarily associated with a Column."), XmlIgnore]
        public string PropertyName { get; set; }

        /// <summary>The referenced Table in a ForeignKey relationship involving this Column.</summary>
        [Browsable(false)]
        public Table ReferenceTable
        {
            get
            {
                if (Table != null)
                {
                    // The first foreign key listing this column decides the reference; later keys
                    // are ignored.
                    foreach (ForeignKey key in Table.ForeignKeys)
                        if (key.ColumnNames.Contains(ColumnName))
                            return Table.Owner[key.TableKey];
                }
                return null;
            }
        }

        /// <summary>If a Column is an outgoing ForeignKey, then this is the name of the referenced destination Table.</summary>
        [Description("If a Column is an outgoing ForeignKey, then this is the name of the referenced destination Table.")]
        public string ReferenceTableName
        {
            // Empty rather than null when there is no reference, so callers can compare strings
            // directly.
            get { Table reference = ReferenceTable; return reference == null ? string.Empty : reference.TableName; }
        }

        /// <summary>A server-specific measure related to the format of data stored in a Column.</summary>
        [DefaultValue(0), Description("A server-specific measure related to the format of data stored in a Column."), XmlIgnore]
        public int Scale { get; set; }

        /// <summary>The data type used to represent a Column on the server.</summary>
        [DefaultValue(""), XmlAttribute(), Description("The data type used to represent a Column on the server.")]
        public string SqlType { get; set; }

        /// <summary>The Table containing a Column.</summary>
        [Browsable(false)]
        public Table Table { get { return Owner == null ? null : Owner.Owner; } }

        /// <summary>The name of the containing Table.</summary>
        [Browsable(false)]
        public string TableName { get { return Table.TableName; } }

        /// <summary>A Column of type XML can have a namespace associated with it. This is the namespace
        /// used in methods of the parent's XML child Column(s).
        /// </summary>
        [Description("A Column of type XML can have a namespace associated with it. This is the namespace used in methods of the parent's XML child Column(s)."), XmlAttribute()]
        public string XmlNamespace { get; set; }

        /// <summary>Adds a ForeignKey relationship to a destination table from this Column.</summary>
        /// <param name="tableKey">The key of the destination Table in the associated ColumnDictionary.</param>
        /// <param name="propertyName">The name of the new Column in the ColumnDictionary of the destination Table.</param>
        public ForeignKey AddForeignKey(string tableKey, string propertyName)
        {
            // The column is first keyed under propertyName so the new foreign key can name it; an
            // existing key of that name makes Add throw and no key is created.
            Table.AddColumn(propertyName, this);
            return Table.AddForeignKey(tableKey, new string[] { propertyName });
        }

        private bool GetColumnFlag(ColumnFlags columnFlag)
        {
            // True if any bit of the mask is set; with single-bit flags that means the flag is on.
            return (ColumnFlags & columnFlag) != 0;
        }

        private void SetColumnFlag(ColumnFlags columnFlag, bool value)
        {
            // Setting adds the bits and clearing removes only these bits, leaving the other flags
            // as they were.
            if (value)
                ColumnFlags |= columnFlag;
            else
                ColumnFlags &= ~columnFlag;
        }

        /// <summary>For debugging.</summary>
        public override string ToString()
        {
            return ColumnName;
        }
    }
}
