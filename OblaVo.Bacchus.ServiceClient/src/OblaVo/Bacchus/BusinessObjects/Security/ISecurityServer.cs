using System.Collections;
using System.Collections.Generic;
using OblaVo.Bacchus.Security.Common;

namespace OblaVo.Bacchus.BusinessObjects.Security
{
    /// <summary>
    /// The security part of the application server: users' permissions, dynamic roles,
    /// conditional rules, deputies and hierarchy paths (backslash paths such as \1\2).
    /// </summary>
    public interface ISecurityServer
    {
        string GetLDAPCommonName(string windowsAccount);
        string GetLDAPAccountName(string windowsAccount);
        string LatestStaticPermissionsVersion(string sessionID);
        void ClearSecurityCache();

        List<SecurableCommandID> GetNISPermissions(string sessionID);
        List<SecurableCommandID> GetNISPermissions(string sessionID, int userID);

        /// <summary>
        /// Keys are the deputised commands; values are ArrayLists of the IDs of the users who
        /// deputise them.
        /// </summary>
        Hashtable GetDeputisedPermissions(string sessionID, int userID);
        DynamicStateDefinition[] GetConditionalInstanceSpecificPermissions(string sessionID, SecurableObjectType objectType, int userID, int instanceID, List<int> dynamicRoleIDs);
        List<SecurableCommandID> GetUnconditionalInstanceSpecificPermissions(string sessionID, SecurableObjectType objectType, int userID, int instanceID, List<int> dynamicRoleIDs);
        string GetUserDepartmentPath(string sessionID, int userID);

        /// <summary>
        /// Keys are dynamic role IDs; values are their DynamicStateDefinitions.
        /// </summary>
        Hashtable GetDynamicRoleDefinitions(string sessionID, SecurableObjectType objectType);
        List<int> DynamicRolesToEvaluate(string sessionID, SecurableObjectType objectType);
        string GetHierarchicalPath(string sessionID, string sourceTable, int objectID);

        /// <summary>
        /// The state definitions, as text, that restrict a static permission.
        /// </summary>
        string[] GetStateDefForStaticPermission(string sessionID, SecurableCommandID securableCommandID);
        List<int> GetDynamicRolesWithPermission(string sessionID, SecurableCommandID cmd);
        List<int> GetActiveDeputorIDs(string sessionID, int userID, SecurableCommandID cmd);
        int[] GetChildDepartmentIDs(string sessionID, int deptID);
    }
}
