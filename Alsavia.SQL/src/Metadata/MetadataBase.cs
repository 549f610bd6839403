/*
 * Keeps a dictionary of table schemas that is filled from SQL Server catalog views, saved and
 * loaded as XML, and used to build reference-count queries. InitTables clears Tables and parks the
 * connection in SqlConnection for GetRows. It then runs the column, primary key and foreign key
 * passes in that order, because the key passes only attach to tables the column pass created, and
 * clears the connection afterwards. Catalog queries are assembled with QueryBuilder paths, and
 * their results are read back by column position. XML persistence covers only the Tables
 * dictionary. GetUnionRefCheck visits every table and unions one counting query for each table
 * that has a foreign key into the target and a matching condition.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Alsavia.SQL.Elements;
using Alsavia.SQL.Elements.Terms;
using OblaVo.Utilities;

namespace Alsavia.SQL.Metadata
{
    public class MetadataBase
    {
        #region Private Fields

        /// <summary>
        /// Starts null and is read or written only through PeriodValues; it is not part of the XML
        /// that SaveToStream writes.
        /// </summary>
        private Dictionary<int, DateTimeRange> mPeriodValues;
        /// <summary>
        /// Starts as an empty dictionary, but LoadFromStream replaces the instance instead of
        /// filling it, so a reference taken before a load still points at the old dictionary.
        /// </summary>
        private TableDictionary mTables = new TableDictionary();

        #endregion

        #region Public Properties

        /// <summary>
        /// Round-trips Tables through in-memory XML serialization as UTF-8 text; assigning it
        /// replaces Tables by way of LoadFromStream.
        /// </summary>
        public string AsXml
        {
            get
            {
                using (var stream = new MemoryStream())
                {
                    SaveToStream(stream);
                    var bytes = new byte[stream.Length];
                    // Serialization leaves the position at the end of the stream, so it is rewound
                    // before the bytes are copied out; the buffer is sized from the full stream
                    // length.
                    stream.Position = 0;
                    stream.Read(bytes, 0, bytes.Length);
                    return Encoding.UTF8.GetString(bytes);
                }
            }
            set
            {
                // The string is encoded as UTF-8 and parsed with the same reader settings that
                // LoadFromStream uses for files.
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(value)))
                {
                    LoadFromStream(stream);
                }
            }
        }

        public Dictionary<int, DateTimeRange> PeriodValues
        {
            get { return mPeriodValues; }
            set { mPeriodValues = value; }
        }

        /// <summary>
        /// Gets the table keys.
        /// </summary>
        /// <value>The table keys.</value>
        public string[] TableKeys
        {
            get
            {
                // Copies the keys into a new array, so changing the returned array does not touch
                // Tables; the order follows the dictionary's key enumeration.
                var keys = new string[Tables.Count];
                Tables.Keys.CopyTo(keys, 0);
                return keys;
            }
        }

        /// <summary>
        /// Gets or sets the table schemas.
        /// </summary>
        /// <value>The table schemas.</value>
        public TableDictionary Tables
        {
            get { return mTables; }
            set { mTables = value; }
        }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Registers the same Column object under a second key, and the old key stays, so the
        /// column is reachable under both names.
        /// </summary>
        public void AddColumnKey(Table table, string oldKey, string newKey)
        {
            table.Columns.Add(newKey, table.Columns[oldKey]);
        }

        private static XmlSerializer GetSerializer()
        {
            // Builds a serializer for the dictionary type; SaveToStream constructs an equivalent
            // serializer directly rather than calling this.
            return new XmlSerializer(typeof(TableDictionary));
        }

        public void LoadFromFile(string fileName)
        {
            // FileMode.Open requires the file to exist.
            using (var fs = new FileStream(fileName, FileMode.Open))
            {
                LoadFromStream(fs);
                fs.Close();
            }
        }

        public void LoadFromStream(Stream stream)
        {
            // DTDs are prohibited, no resolver is set so external resources are not fetched, and
            // whitespace-only nodes are skipped.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null, IgnoreWhitespace = true };
            using (var reader = XmlReader.Create(stream, settings))
            {
                // The field is assigned only after Deserialize returns, so a failed load leaves
                // the previous tables in place.
                mTables = (TableDictionary)GetSerializer().Deserialize(reader);
            }
        }

        public void SaveToFile(string fileName)
        {
            // FileMode.Create overwrites an existing file or creates a new one.
            using (var fs = new FileStream(fileName, FileMode.Create))
            {
                SaveToStream(fs);
                fs.Flush();
                fs.Close();
            }
        }

        public void SaveToStream(Stream stream)
        {
            new XmlSerializer(typeof(TableDictionary)).Serialize(stream, Tables);
        }

        #endregion

        #region Protected

        /// <summary>
        /// Every XML column with a namespace adds an entry under the same prefix "NS", so a table
        /// with two such columns yields two entries; GetUnionRefCheck keeps the first.
        /// </summary>
        private List<XmlNamespace> GetXmlNamespaces(string sourceEntityName)
        {
            var xmlNamespaces = new List<XmlNamespace>();
            // Callers pass keys taken from Tables.Keys, so the lookup finds an entry.
            var sourceTable = Tables[sourceEntityName];
            foreach (var item in sourceTable.Columns)
            {
                var column = item.Value;
                if (!string.IsNullOrWhiteSpace(column.XmlNamespace))
                {
                    xmlNamespaces.Add(new XmlNamespace("NS", column.XmlNamespace));
                }
            }
            return xmlNamespaces;
        }

        /// <summary>
        /// Builds a SELECT nested under parentQuery that returns the source key as "Entity" and
        /// COUNT(*) as "ReferenceCount", filtered by an OR of conditions over every foreign key
        /// from source to target. It returns null when no condition results: the source is the
        /// target, no foreign key points at the target, ids is empty, or the key columns have other
        /// data kinds. For example, with two Reference-kind foreign keys to the target and ids {3,
        /// 7}, the filter has one IN (3, 7) term per key column, joined by OR.
        /// </summary>
        private SelectQuery GetQueryRefCheck(Query parentQuery, string sourceEntityName, string targetEntityName, params int[] ids)
        {
            var sourceTable = Tables[sourceEntityName];
            var targetTable = Tables[targetEntityName];
            var query = new SelectQuery(parentQuery.QueryBuilder, parentQuery);

            // A Disjunction groups terms with OR.
            var disjunction = new Disjunction();
            // Tables are compared by object identity, so a key added by AddTableKey for the
            // target's table also counts as the target itself and yields no query.
            if (!ReferenceEquals(sourceTable, targetTable))
            {
                // The Where clause that will be used if ids are given.
                foreach (var foreignKey in sourceTable.ForeignKeys)
                {
                    // Identity comparison means a foreign key whose TableKey is any key mapped to
                    // the target's Table object matches.
                    if (ReferenceEquals(Tables[foreignKey.TableKey], targetTable))
                    {
                        // Only the first column of each foreign key is used to build the
                        // condition.
                        var columnName = foreignKey.ColumnNames[0];
                        var fullyQualifiedName = string.Format("{0}.{1}", sourceEntityName, columnName);
                        var selectClause = query.SelectClause;
                        // The select list is added once, on the first matching foreign key, and is
                        // shared by all the conditions that follow.
                        if (selectClause.IsEmpty)
                        {
                            selectClause.AddAs(new Constant(sourceEntityName), "Entity");
                            selectClause.AddAs(new Aggregate(AggregateFunction.COUNT, Term.Star), "ReferenceCount");
                        }
                        if (ids != null && ids.Length > 0)
                        {
                            var columnTerm = query[fullyQualifiedName];
                            // Reference and Queue columns get a single IN over all ids; a
                            // Collection column gets one CONTAINING term per id, so ids {3, 7} add
                            // two OR'd terms; any other kind adds nothing.
                            switch (columnTerm.DataKind)
                            {
                                case DataKind.Reference:
                                case DataKind.Queue:
                                    disjunction.Add(new Expression(columnTerm, Operator.In, Function.List(ids)));
                                    break;
                                case DataKind.Collection:
                                    foreach (var id in ids)
                                    {
                                        disjunction.Add(new Expression(columnTerm, Operator.Containing, id));
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            // Without any condition the query would count every row, so null is returned and the
            // caller leaves it out of the union.
            if (disjunction.Count == 0)
            {
                return null;
            }
            query.Where = disjunction;
            return query;
        }

        /// <summary>
        /// Returns null when ids is null or empty, when the target key is not in Tables, or when no
        /// source table contributes a query. The QueryBuilder shares this instance's Tables
        /// dictionary, and every table key is visited, so a Table registered under two keys is
        /// queried twice.
        /// </summary>
        protected Union GetUnionRefCheck(string targetEntityName, params int[] ids)
        {
            if (ids == null
                || ids.Length <= 0
                || !Tables.ContainsKey(targetEntityName))
            {
                return null;
            }
            var queryBuilder = new QueryBuilder { Tables = Tables };
            var union = new Union(queryBuilder);
            var withItems = new List<WithItem>();

            foreach (var sourceEntityName in Tables.Keys)
            {
                // Namespaces are gathered from every table, including tables that add no query to
                // the union. SQL Server takes each prefix once, so the first namespace of a prefix
                // is kept, as ColumnTerm keeps it.
                foreach (var xmlNamespace in GetXmlNamespaces(sourceEntityName))
                {
                    // The list is filled only with XmlNamespace items within this method, so the
                    // cast holds.
                    if (!withItems.Exists(item => ((XmlNamespace)item).Prefix == xmlNamespace.Prefix))
                        withItems.Add(xmlNamespace);
                }
                // Each per-table query is created with the union as its parent query.
                var selectQuery = GetQueryRefCheck(union, sourceEntityName, targetEntityName, ids);
                if (selectQuery != null)
                {
                    union.Add(selectQuery);
                }
            }
            // The namespace items are set even when the union ends up empty and null is returned.
            union.SetWithItems(withItems);
            return union.IsEmpty ? null : union;
        }

        /// <summary>
        /// Adds the table key.
        /// </summary>
        /// <param name="oldKey">The old key.</param>
        /// <param name="newKey">The new key.</param>
        public void AddTableKey(string oldKey, string newKey)
        {
            // Maps a second key to the same Table object; GetUnionRefCheck then visits that table
            // once per key, and identity comparisons treat both keys as one table.
            Tables.Add(newKey, Tables[oldKey]);
        }

        /// <summary>
        /// Sets the table key.
        /// </summary>
        /// <param name="oldKey">The old key.</param>
        /// <param name="newKey">The new key.</param>
        public void SetTableKey(string oldKey, string newKey)
        {
            // The table is read before removal, then stored under the new key; foreign keys
            // elsewhere that hold oldKey as their TableKey are not changed here.
            var table = Tables[oldKey];
            Tables.Remove(oldKey);
            Tables.Add(newKey, table);
        }

        /// <summary>
        /// GetRows runs its queries over this connection; InitTables sets it for the catalog passes
        /// and sets it back to null when they finish.
        /// </summary>
        public SqlConnection SqlConnection { get; set; }

        #endregion

        #region Private

        private static QueryBuilder NewQueryBuilder
        {
            // A new builder is returned on each access, so each catalog query declares its own
            // tables; paths such as "sys.indexes/sys.index_columns/object_id" step from a table to
            // a linked table using the '/' separator.
            get { return new QueryBuilder('/'); }
        }

        /// <summary>
        /// Query to get foreign keys.
        /// </summary>
        /// <value>The foreign key query.</value>
        private static SelectQuery QueryForeignKeys
        {
            get
            {
                var queryBuilder = NewQueryBuilder;
                var foreignKeys = queryBuilder.AddTable("sys.foreign_keys", new[] { "name", "object_id", "parent_object_id", "referenced_object_id" });
                foreignKeys.AddPrimaryKey("object_id");
                var foreignKeyColumns = queryBuilder.AddTable("sys.foreign_key_columns", new[] { "constraint_object_id", "parent_object_id", "parent_column_id", "referenced_object_id", "referenced_column_id" });
                // This link lets the "sys.foreign_keys/sys.foreign_key_columns/..." paths reach
                // the column rows through constraint_object_id.
                foreignKeyColumns.AddForeignKey("sys.foreign_keys", "constraint_object_id");
                var query = new SelectQuery(queryBuilder);
                var foreignKeyName = query["sys.foreign_keys/name"];
                var referencingTableName = Function.ObjectName(query["sys.foreign_keys/parent_object_id"]);
                var referencingColumnName = Function.ColName(query["sys.foreign_keys/sys.foreign_key_columns/parent_object_id"],
                                                             query["sys.foreign_keys/sys.foreign_key_columns/parent_column_id"]);
                var referencedTableName = Function.ObjectName(query["sys.foreign_keys/referenced_object_id"]);
                var referencedColumnName = Function.ColName(query["sys.foreign_keys/sys.foreign_key_columns/referenced_object_id"],
                                                            query["sys.foreign_keys/sys.foreign_key_columns/referenced_column_id"]);
                // The column order is a contract: InitForeignKeys reads position 1 as the
                // referencing table, 2 as the referencing column and 3 as the referenced table, so
                // reordering these SelectAs calls breaks it.
                query.SelectAs(foreignKeyName, "Foreign Key");
                query.SelectAs(referencingTableName, "Table Name");
                query.SelectAs(referencingColumnName, "Column Name");
                query.SelectAs(referencedTableName, "Reference Table Name");
                query.SelectAs(referencedColumnName, "Reference Column Name");
                query.OrderBy(referencingTableName, referencingColumnName);
                return query;
            }
        }

        /// <summary>
        /// Query to get primary keys.
        /// </summary>
        /// <value>The primary key query.</value>
        private static SelectQuery QueryPrimaryKeys
        {
            get
            {
                var queryBuilder = NewQueryBuilder;
                var indexes = queryBuilder.AddTable("sys.indexes", new[] { "name", "index_id", "object_id", "is_primary_key" });
                // The key is composite because index_id is unique only within one object.
                indexes.AddPrimaryKey("index_id", "object_id");
                var indexColumns = queryBuilder.AddTable("sys.index_columns", new[] { "index_id", "object_id", "column_id" });
                indexColumns.AddForeignKey("sys.indexes", "index_id", "object_id");
                var query = new SelectQuery(queryBuilder);
                var primaryKeyName = query["sys.indexes/name"];
                var tableName = Function.ObjectName(query["sys.indexes/sys.index_columns/object_id"]);
                var columnName = Function.ColName(query["sys.indexes/sys.index_columns/object_id"],
                                                  query["sys.indexes/sys.index_columns/column_id"]);
                // InitPrimaryKeys reads position 1 as the table and 2 as the column, so this order
                // must be kept.
                query.SelectAs(primaryKeyName, "Primary Key");
                query.SelectAs(tableName, "Table Name");
                query.SelectAs(columnName, "Column Name");
                // Keeps only the indexes that back a primary key; other indexes on the same tables
                // are dropped.
                query.Where = new Expression(query["sys.indexes/is_primary_key"], Operator.Equal, 1);
                query.OrderBy(tableName, columnName);
                return query;
            }
        }

        /// <summary>
        /// Lists one row per column of every object in the given catalog view, joined to its type
        /// name. Positions 0 to 7 are read by index in InitTableColumns, and the sort by table
        /// name, then column name, keeps each table's rows contiguous, which the table grouping
        /// there relies on.
        /// </summary>
        private static SelectQuery GetQueryTableViewColumns(string sysViewName)
        {
            var queryBuilder = NewQueryBuilder;
            // Prefixes each path with the catalog view name, so the same query serves both
            // sys.tables and sys.views.
            Func<string, string> tableCode = item => string.Format("{0}/{1}", sysViewName, item);
            var tables = queryBuilder.AddTable(sysViewName, new[] { "name", "object_id" });
            var columns = queryBuilder.AddTable("sys.columns", new[] { "name", "object_id", "user_type_id", "max_length", "precision", "scale", "is_nullable", "xml_collection_id" });
            var types = queryBuilder.AddTable("sys.types", new[] { "name", "user_type_id" });
            tables.AddPrimaryKey("object_id");
            columns.AddForeignKey(sysViewName, "object_id");
            types.AddPrimaryKey("user_type_id");
            columns.AddForeignKey("sys.types", "user_type_id");
            var query = new SelectQuery(queryBuilder);
            query.SelectAs(query[tableCode("name")], "Table");
            query.SelectAs(query[tableCode("sys.columns/name")], "Column Name");
            query.SelectAs(query[tableCode("sys.columns/sys.types/name")], "Column Type");
            query.SelectAs(query[tableCode("sys.columns/is_nullable")], "Nullable?");
            query.SelectAs(query[tableCode("sys.columns/max_length")], "Max Length");
            query.SelectAs(query[tableCode("sys.columns/precision")], "Precision");
            query.SelectAs(query[tableCode("sys.columns/scale")], "Scale");
            query.SelectAs(query[tableCode("sys.columns/xml_collection_id")], "Xml Collection ID");
            query.OrderBy(query[tableCode("name")], query[tableCode("sys.columns/name")]);
            return query;
        }

        protected DataRowCollection GetRows(SelectQuery selectQuery)
        {
            // Returns null when GetDataTable yields no table; otherwise it returns that table's
            // rows.
            var table = selectQuery.GetDataTable(SqlConnection);
            return table == null ? null : table.Rows;
        }

        /// <summary>
        /// Returns the catalog name unchanged; an override must map names consistently, because the
        /// column pass, both key passes and FindTable all go through it.
        /// </summary>
        protected virtual string GetTableKey(string tableName)
        {
            return tableName;
        }

        protected virtual void InitForeignKeys(MetadataOptions metadataOptions)
        {
            // A composite foreign key returns one row per column, so AddForeignKey is called once
            // for each of its columns.
            foreach (DataRow row in GetRows(QueryForeignKeys))
            {
                // Rows whose referencing table was not created by the column pass are skipped.
                var table = FindTable(row[1]);
                if (table == null)
                {
                    continue;
                }
                table.AddForeignKey(GetTableKey(row[3].ToString()), row[2].ToString());
            }
        }

        protected virtual void InitPrimaryKeys(MetadataOptions metadataOptions)
        {
            // A composite primary key yields one row, and so one AddPrimaryKey call, per column.
            foreach (DataRow row in GetRows(QueryPrimaryKeys))
            {
                var table = FindTable(row[1]);
                if (table == null)
                {
                    continue;
                }
                table.AddPrimaryKey(row[2].ToString());
            }
        }

        protected virtual void InitTableColumns(MetadataOptions metadataOptions)
        {
            // Rows arrive sorted by table, so a new Table is created only when the name changes:
            // rows (A, x), (A, y), (B, z) create A once, then B.
            var currentTableName = string.Empty;
            Table currentTable = null;
            foreach (var viewName in new[]{"sys.tables", "sys.views"})
                foreach (DataRow row in GetRows(GetQueryTableViewColumns(viewName)))
                {
                    var tableName = row[0].ToString();
                    if (currentTableName != tableName)
                    {
                        currentTableName = tableName;
                        currentTable = Tables.AddNewTable(GetTableKey(tableName), tableName);
                    }
                    var sqlType = row[2].ToString();
                    // Columns are added only when AddNewTable returned a table.
                    if (currentTable != null)
                    {
                        // Positions 1 to 6 hold name, type, nullability, max length, precision and
                        // scale, matching the SelectAs order in GetQueryTableViewColumns.
                        var column = currentTable.AddNewColumn(row[1].ToString(),
                            //type
                                                               sqlType,
                            //isNullable
                                                               Convert.ToBoolean(row[3]),
                            //length
                                                               Convert.ToInt32(row[4]),
                            //precision
                                                               Convert.ToInt32(row[5]),
                            //scale
                                                               Convert.ToInt32(row[6])
                            );
                        if (sqlType == "xml")
                        {
                            string xmlSchemaNamespace;
                            // Position 7 is the XML collection id; an empty collection name means
                            // no collection was found, and the column is then left without a
                            // namespace.
                            var xmlSchemaCollectionName = GetXmlSchemaCollectionName(Convert.ToInt32(row[7]), out xmlSchemaNamespace);
                            if (xmlSchemaCollectionName != string.Empty)
                            {
                                column.XmlNamespace = xmlSchemaNamespace;
                                // Dynamic columns are expanded only when IncludeDynamicColumns is
                                // set and OmitOccurrenceModule is clear; with both flags set,
                                // nothing is expanded.
                                if ((metadataOptions & MetadataOptions.OmitOccurrenceModule) == 0 && (metadataOptions & MetadataOptions.IncludeDynamicColumns) != 0)
                                {
                                    InitXmlColumns(column, xmlSchemaCollectionName, metadataOptions);
                                }
                            }
                        }
                    }
                }
        }

        protected void InitTables(SqlConnection sqlConnection, MetadataOptions metadataOptions)
        {
            Tables.Clear();
            SqlConnection = sqlConnection;
            // The key passes look tables up with FindTable, so the columns must be loaded first,
            // or every key row is skipped.
            InitTableColumns(metadataOptions);
            InitPrimaryKeys(metadataOptions);
            InitForeignKeys(metadataOptions);
            SqlConnection = null;
        }

        /// <summary>
        /// Walks the node and all its descendants depth first; each element named "Value"
        /// overwrites DataKind, IsNullable and SqlType, so the last one in document order wins.
        /// Such an element must carry "type" and "nillable" attributes, because their Value is read
        /// without a null check; only the literal "true" makes the column nullable.
        /// </summary>
        protected virtual void InitXmlColumnAttributes(Column column, XmlNode node)
        {
            var xmlAttributeCollection = node.Attributes;
            var nameAttribute = xmlAttributeCollection["name"];
            if (nameAttribute != null && nameAttribute.Value == "Value")
            {
                var dataKind = GetColumnDataKind(xmlAttributeCollection["type"].Value);
                column.DataKind = dataKind;
                column.IsNullable = xmlAttributeCollection["nillable"].Value == "true";
                column.SqlType = Utils.ToSqlType(dataKind);
            }
            if (node.HasChildNodes)
            {
                foreach (XmlNode childNode in node.ChildNodes)
                {
                    InitXmlColumnAttributes(column, childNode);
                }
            }
        }

        /// <summary>
        /// Loads the schema text, with no resolver for external resources, and adds one column to
        /// the parent's table for each direct child of the root, named by its "name" attribute.
        /// Each new column points back to the XML column through ParentKey. An empty schema string
        /// makes LoadXml throw.
        /// </summary>
        public virtual void InitXmlColumns(Column parentColumn, string xmlSchemaCollectionName, MetadataOptions metadataOptions)
        {
            var xmlSchema = GetXmlSchema(xmlSchemaCollectionName);
            var xmlDocument = new XmlDocument();
            xmlDocument.XmlResolver = null;
            xmlDocument.LoadXml(xmlSchema);
            if (xmlDocument.DocumentElement != null)
            {
                foreach (XmlNode childNode in xmlDocument.DocumentElement.ChildNodes)
                {
                    var column = parentColumn.Table.AddNewColumn(childNode.Attributes["name"].Value);
                    column.ParentKey = parentColumn.ColumnName;
                    // Category is set to empty for every generated column.
                    column.Category = string.Empty;
                    InitXmlColumnAttributes(column, childNode);
                }
            }
        }

        private Table FindTable(object tableName)
        {
            Table table;
            // The raw cell value goes through GetTableKey, so the lookup matches how the column
            // pass keyed its tables; a missing key gives null.
            Tables.TryGetValue(GetTableKey(tableName.ToString()), out table);
            return table;
        }

        private static DataKind GetColumnDataKind(string xmlAttributeValue)
        {
            // Only the exact "xsd:" prefix matches: "xsd:string" maps to String, while "xs:string"
            // or any unlisted type maps to Invalid.
            switch (xmlAttributeValue)
            {
                case "xsd:boolean":
                    return DataKind.Boolean;
                case "xsd:dateTime":
                    return DataKind.DateTime;
                case "xsd:decimal":
                    return DataKind.Number;
                case "xsd:string":
                    return DataKind.String;
                default:
                    return DataKind.Invalid;
            }
        }

        private string GetXmlSchema(string xmlSchemaCollectionName)
        {
            var queryBuilder = NewQueryBuilder;
            var query = new SelectQuery(queryBuilder);
            query.Select(Function.XmlSchemaNamespace("dbo", xmlSchemaCollectionName));
            var rows = GetRows(query);
            // Returns the first cell of the first row, or an empty string when the query returns
            // no rows.
            return rows.Count > 0 ? rows[0][0].ToString() : string.Empty;
        }

        private string GetXmlSchemaCollectionName(int xmlCollectionId, out string xmlSchemaNamespace)
        {
            var queryBuilder = NewQueryBuilder;
            var collections = queryBuilder.AddTable("sys.xml_schema_collections", new[] { "xml_collection_id", "schema_id", "principal_id", "name" });
            collections.AddPrimaryKey("xml_collection_id");
            var namespaces = queryBuilder.AddTable("sys.xml_schema_namespaces", new[] { "xml_collection_id", "name" });
            namespaces.AddForeignKey("sys.xml_schema_collections", "xml_collection_id");
            // The join to the namespace view returns one row per namespace of the collection, and
            // only the first row returned is used.
            var query = new SelectQuery(queryBuilder);
            query.SelectPath("sys.xml_schema_collections/name");
            query.SelectPath("sys.xml_schema_collections/sys.xml_schema_namespaces/name");
            query.Where = new Expression(query["sys.xml_schema_collections/xml_collection_id"], Operator.Equal, xmlCollectionId);
            var rows = GetRows(query);
            if (rows.Count > 0)
            {
                var row = rows[0];
                xmlSchemaNamespace = row[1].ToString();
                return row[0].ToString();
            }
            // With no matching collection, both outputs are empty strings, and InitTableColumns
            // then skips the namespace and the dynamic columns.
            xmlSchemaNamespace = string.Empty;
            return string.Empty;
        }

        #endregion
    }
}
