using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.Contracts;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Alsavia.SQL.Metadata
{
    //  Each table is a collection of related columns.
    public class Table
    {
        private List<ForeignKey> mForeignKeys;

        private StringCollection mPrimaryKey;

        //  Required by the XmlSerializer:
        public Table() : this(string.Empty)
        {
        }
        
        internal Table(string tableName, params string[] columnNames)
        {
            this.Columns = new ColumnDictionary(this);
            this.TableName = tableName;
            this.AddNewColumns(columnNames);
        }
        
        //  Returns the Column object associated with a column key:
        public Column this[string columnKey]
        {
            get
            {
                return this.Columns[columnKey];
            }
        }

        //  A collection of column keys:
        [Browsable(false)]
        public string[] ColumnKeys
        {
            get
            {
                string[] columnKeys = new string[this.Columns.Count];
                this.Columns.Keys.CopyTo(columnKeys, 0);
                return columnKeys;
            }
        }
        
        //  A property which reflects a collection of Column objects:
        [Browsable(false)]
        public ColumnDictionary Columns { get; set; }
        
        //  A transposition operation for the key assigned to a
        //  metadata.Table within the metadata.TableDictionary of
        //  its owner.
        [XmlIgnore]
        [Description(@"The name of the type of business object primarily associated with a Table. Note that any given Table may have more than one business object type primarily associated with it.")]
        public string EntityName
        {
            get
            {
                // Key lookup goes through the owner, so a Table not yet added to a dictionary has
                // no owner and this fails.
                return this.Owner.GetKey(this);
            }
            set
            {
                this.Owner.SetKey(this, value);
            }
        }

        [Description(@"A Table's collection of outgoing ForeignKey objects, each of which corresponds to the PrimaryKey in a specified destination Table.")]
        public List<ForeignKey> ForeignKeys
        {
            get
            {
                if (this.mForeignKeys == null)
                {
                    this.mForeignKeys = new List<ForeignKey>();
                }

                return this.mForeignKeys;
            }
        }

        //  This property really is table specific, so it belongs with the
        //  table object - not any sort of specialized row handler.
        [Description(@"Tables containing self-references are termed Hierarchical.")]
        public bool IsHierarchical
        {
            get
            {
                // Hierarchy is inferred only from a column literally named ParentID.
                return this.Columns.ContainsKey(@"ParentID");
            }
        }
        
        //  A Table is qualified as a MasterTable if any other table contains an outgoing
        //  foreign key which references the potential masterTable.
        [Description(@"A Master Table is one whose PrimaryKey is referenced by one or more incoming ForeignKey objects.")]
        public bool IsMasterTable
        {
            get
            {
                // Scans every table in the owner, the table itself included, so cost grows with
                // the dictionary size.
                foreach (Table table in this.Owner.Values)
                {
                    if (table.FindKey(this) != null)
                    {
                        return true;
                    }
                }
                
                return false;
            }
        }

        //  A table's owner must be retrieved from a serialized form of its parent
        //  TableDictionary, so the Xml element for Owner is omitted:
        [XmlIgnore, Browsable(false)]
        public TableDictionary Owner { get; set; }
        
        [Description(@"A collection of columns which uniquely identify a row.")]
        public StringCollection PrimaryKey
        {
            get
            {
                if (this.mPrimaryKey == null)
                {
                    this.mPrimaryKey = new StringCollection();
                }
                
                return this.mPrimaryKey;
            }
            set { this.mPrimaryKey = value; }
        }
        
        //  Return columns which are sub-components of parent columns:
        internal IEnumerable<Column> SubColumns
        {
            get
            {
                // Only columns with a parent column are returned, evaluated anew on each
                // enumeration.
                return this.Columns.Values.Where(column => column.HasParentColumn);
            }
        }

        [XmlAttribute, Description(@"This is the name of the Table in the database schema.")]
        public string TableName { get; set; }

        public Column AddColumn(string columnName, Column column)
        {
            Contract.Requires(!this.Columns.ContainsKey(columnName));

            this.Columns.AddColumn(columnName, column);
            return column;
        }

        public ForeignKey AddForeignKey(string tableKey, params string[] columnNames)
        {
            var result = new ForeignKey(tableKey, columnNames);
            this.ForeignKeys.Add(result);
            
            return result;
        }
        
        //  A shortcut which will work with
        //  the current metadata table headings:
        public Column AddNewColumn(string columnName)
        {
            // The defaults are an empty SQL type, nullable, and zero length, precision and scale.
            return this.AddNewColumn(columnName, string.Empty, true, 0, 0, 0);
        }

        //  This function supplies context for Column contructor.
        //  It also calls the Table.AddColumn function, which
        //  does some plumbing for Xml attribution.
		public Column AddNewColumn(string columnName, string sqlType, bool isNullable, int maxLength, int precision, int scale)
        {
			Contract.Ensures(Contract.Result<Column>() != null);

			return this.AddColumn(columnName, new Column(columnName, sqlType, isNullable, maxLength, precision, scale));
        }
        
        public void AddNewColumns(params string[] columnNames)
        {
            // A null list adds nothing, which lets the parameterless constructor pass none.
            if (columnNames == null)
            {
                return;
            }
            
            foreach (string columnName in columnNames)
            {
                this.AddNewColumn(columnName);
            }
        }
        public void AddPrimaryKey(params string[] columnNames)
        {
			Contract.Assume(columnNames != null);
			
            this.PrimaryKey.AddRange(columnNames);
        }
        public ForeignKey FindKey(params string[] columnNames)
        {
			Contract.Requires(columnNames.Any());
			
			if (this.ForeignKeys.Count == 0)
			{
			    return null;
			}

            {
                int n = columnNames.Length;

                foreach (ForeignKey foreignKey in this.ForeignKeys)
                {
					Contract.Assume(foreignKey != null);
                    // Keys match only when column count and order are identical; the same columns
                    // in another order do not match.
                    if (foreignKey.ColumnNames.Count == n)
                    {
                        bool eq = true;
                        for (int i = 0; i < n && eq; i++)
                        {
                            eq &= foreignKey.ColumnNames[i] == columnNames[i];
                        }

                        if (eq)
                        {
                            return foreignKey;
                        }
                    }
                }
            }

            return null;
        }

        //  Determine whether a given masterTable is referenced
        //  in the foreignKeys of this.  If so, return the foreign key:
        public ForeignKey FindKey(Table table)
		{
			Contract.Assume(this.ForeignKeys != null);
			
			foreach (ForeignKey foreignKey in this.ForeignKeys)
			{
				// Compared by reference against the owner's entry, so the table must be the
				// instance held in the same dictionary.
				if (this.Owner[foreignKey.TableKey] == table)
				{
					return foreignKey;
				}
			}
			
			return null;
		}
		
        //  Remove a ForeignKey from this:
        public void RemoveForeignKey(string tableKey)
        {
            // If no key references that table, FindKey returns null and Remove does nothing.
            this.ForeignKeys.Remove(this.FindKey(this.Owner[tableKey]));
        }
		
		//  Change a property name:
		public void SetPropertyName(string oldPropertyName, string newPropertyName)
		{
			this.Columns.SetPropertyName(oldPropertyName, newPropertyName);
		}
		
		public override string ToString()
        {
            return this.TableName;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return this.Columns.Values.GetEnumerator();
        }
    }
}
