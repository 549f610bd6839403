// Stand-in for the application server's metadata server, written from the calls that
// OblaVo.Bacchus.ServiceClient makes: references and field types come from the data file's
// columns, and SQL is a SELECT from the context with the condition's criteria text as its WHERE
// clause.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OblaVo.Bacchus.BusinessObjects.Security;
using OblaVo.CommonInterfaces;
using OblaVo.Filters.Conditions;
using OblaVo.Metadata;
using OblaVo.QueryBuilder;
using OblaVo.Utilities;

namespace OblaVo.Bacchus.Server
{
    public class MetadataServer : ServerObject, IMetadataServer
    {
        private readonly ServerState mState;

        public MetadataServer(ServerState state)
        {
            mState = state;
        }

        private IEnumerable<ColumnData> ColumnsReferencing(string connectionID, string objectName)
        {
            mState.Data.GetConnection(connectionID);
            return mState.Data.Columns.Where(c => string.Equals(c.References, objectName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Table.Column of each column that references the object.
        /// </summary>
        public ArrayList GetColumnsReferencingObject(string connectionID, string objectName)
        {
            return new ArrayList(ColumnsReferencing(connectionID, objectName).Select(c => c.Table + "." + c.Name).ToArray());
        }

        public bool IsItemReferenced(string connectionID, string objectName, int[] ids)
        {
            return GetReferencesToObject(connectionID, objectName, ids).Count > 0;
        }

        /// <summary>
        /// For each referencing column that holds any of the IDs, Table.Column and how many of
        /// its rows hold one.
        /// </summary>
        public Dictionary<string, int> GetReferencesToObject(string connectionID, string objectName, int[] ids)
        {
            Dictionary<string, int> references = new Dictionary<string, int>();
            foreach (ColumnData column in ColumnsReferencing(connectionID, objectName))
            {
                int count = column.Values.Count(ids.Contains);
                if (count > 0)
                    references[column.Table + "." + column.Name] = count;
            }
            return references;
        }

        public string BuildSql(string connectionID, int userID, int deptID, string context, Condition condition, Field[] fields)
        {
            return BuildSql(connectionID, userID, deptID, context, condition, fields.Select(f => f.Path).ToArray());
        }

        public string BuildSql(string connectionID, int userID, int deptID, string context, Condition condition, FieldCollection fields)
        {
            return BuildSql(connectionID, userID, deptID, context, condition, fields.Cast<Field>().Select(f => f.Path).ToArray());
        }

        /// <summary>
        /// Without paths every column is selected.
        /// </summary>
        public string BuildSql(string connectionID, int userID, int deptID, string context, Condition condition, string[] paths)
        {
            mState.Data.GetConnection(connectionID);
            string columns = paths == null || paths.Length == 0 ? "*" : string.Join(", ", paths.Select(p => "[" + p + "]").ToArray());
            string sql = "SELECT " + columns + " FROM [" + context + "]";
            if (condition != null)
            {
                // The tokens for the current user and department stand for the given ones.
                ServerLookupValues lookupValues = new ServerLookupValues(mState.Data, userID, deptID);
                lock (typeof(ConditionTranslator))
                {
                    IBacchusIdentityProvider identityProvider = ConditionTranslator.IdentityProvider;
                    ConditionTranslator.IdentityProvider = lookupValues;
                    try
                    {
                        // A copy, so that an in-process caller's condition keeps its own lookups.
                        condition = condition.Clone();
                        condition.LookupValues = lookupValues;
                        sql += " WHERE " + condition.ToCriteriaString(context);
                    }
                    finally
                    {
                        ConditionTranslator.IdentityProvider = identityProvider;
                    }
                }
            }
            return sql;
        }

        public string BuildSql(string connectionID, int userID, int deptID, string context, Condition condition)
        {
            return BuildSql(connectionID, userID, deptID, context, condition, (string[])null);
        }

        public string[] GetConfidentialFields(string connectionID)
        {
            return mState.Data.GetConnection(connectionID).ConfidentialFields.ToArray();
        }
    }

    /// <summary>
    /// The types, references and captions of the data file's columns (paths Table.Name), the
    /// hierarchy paths of the referenced tables, and the user and department a query is for.
    /// </summary>
    internal class ServerLookupValues : ILookupValues, IBacchusIdentityProvider
    {
        private readonly ServerData mData;
        private readonly int mUserID;
        private readonly int mDepartmentID;
        private readonly List<ILookupValueHelper> mHelpers = new List<ILookupValueHelper>();

        public ServerLookupValues(ServerData data, int userID, int departmentID)
        {
            mData = data;
            mUserID = userID;
            mDepartmentID = departmentID;
        }

        private ColumnData GetColumn(string path)
        {
            return mData.Columns.FirstOrDefault(c => c.Table + "." + c.Name == path) ?? new ColumnData();
        }

        public DataType GetDataType(string path) { return GetColumn(path).DataType; }
        public FieldMetadata GetFieldMetadata(string path) { return new FieldMetadata { DataType = GetDataType(path) }; }
        public string GetReferenceTypeName(string path) { return GetColumn(path).References; }
        public string GetFieldCaption(string path) { return path.Substring(path.LastIndexOf('.') + 1); }
        public string GetValueCaption(string path, int key) { return key.ToString(); }
        public IList GetLookupList(string path) { return new ArrayList(); }
        public string GetCalculatedFieldName() { return "Path"; }
        public string GetCalculatedPath(string path, int itemID) { return mData.GetPath(GetReferenceTypeName(path), itemID); }
        public IList<ILookupValueHelper> LookupHelpers { get { return mHelpers; } }
        public Dictionary<int, DateTimeRange> GetPeriodValues() { return new Dictionary<int, DateTimeRange>(); }
        public void RegisterHelper(ILookupValueHelper helper) { mHelpers.Add(helper); }
        public int GetCurrentUserID() { return mUserID; }
        public int GetCurrentUserDepartmentID() { return mDepartmentID; }
    }
}
