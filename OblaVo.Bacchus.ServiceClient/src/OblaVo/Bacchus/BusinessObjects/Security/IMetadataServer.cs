/*
 * Every call names a database by connection ID. The reference lookups take an object name, and two
 * of them also take item IDs. The BuildSql overloads turn a Condition into SQL text for a user and
 * department.
 */
using System.Collections;
using System.Collections.Generic;
using OblaVo.Filters.Conditions;
using OblaVo.QueryBuilder;

namespace OblaVo.Bacchus.BusinessObjects.Security
{
    /// <summary>
    /// References between the database's objects, and SQL built from conditions.
    /// </summary>
    public interface IMetadataServer
    {
        ArrayList GetColumnsReferencingObject(string connectionID, string objectName);
        bool IsItemReferenced(string connectionID, string objectName, int[] ids);
        Dictionary<string, int> GetReferencesToObject(string connectionID, string objectName, int[] ids);
        /// <summary>
        /// The four overloads differ only in how the output columns are given: a Field array, a
        /// FieldCollection, string paths, or none.
        /// </summary>
        string BuildSql(string connectionID, int userID, int deptID, string context, Condition condition, Field[] fields);
        string BuildSql(string connectionID, int userID, int deptID, string context, Condition condition, FieldCollection fields);
        string BuildSql(string connectionID, int userID, int deptID, string context, Condition condition, string[] paths);
        string BuildSql(string connectionID, int userID, int deptID, string context, Condition condition);
        string[] GetConfidentialFields(string connectionID);
    }
}
