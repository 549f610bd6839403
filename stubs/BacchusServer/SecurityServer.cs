// Stand-in for the application server's security server, written from the calls that
// OblaVo.Bacchus.ServiceClient makes; every answer comes from the data file and the session.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using OblaVo.Bacchus.BusinessObjects.Security;
using OblaVo.Bacchus.Security.Common;

namespace OblaVo.Bacchus.Server
{
    public class SecurityServer : ServerObject, ISecurityServer
    {
        private const string DepartmentTable = "yDepartment";
        private readonly ServerState mState;

        public SecurityServer(ServerState state)
        {
            mState = state;
        }

        private IEnumerable<RoleData> StaticRoles(UserData user)
        {
            return mState.Data.Roles.Where(r => r.Definition == null && user.Roles.Contains(r.ID));
        }

        private IEnumerable<RoleData> DynamicRoles(SecurableObjectType objectType)
        {
            return mState.Data.Roles.Where(r => r.Definition != null && r.ObjectType == objectType);
        }

        private IEnumerable<DeputyData> ActiveDeputies(int userID)
        {
            return mState.Data.Deputies.Where(d => d.UserID == userID && d.Until > DateTime.Now);
        }

        /// <summary>
        /// The common name of the user with that Windows account, or null.
        /// </summary>
        public string GetLDAPCommonName(string windowsAccount)
        {
            UserData user = mState.Data.GetUserByAccount(windowsAccount);
            return user == null ? null : user.FullName;
        }

        /// <summary>
        /// The account name without its domain.
        /// </summary>
        public string GetLDAPAccountName(string windowsAccount)
        {
            return windowsAccount.Substring(windowsAccount.LastIndexOf('\\') + 1);
        }

        /// <summary>
        /// Changes whenever the data file is read again after a change.
        /// </summary>
        public string LatestStaticPermissionsVersion(string sessionID)
        {
            mState.GetSession(sessionID);
            // Reading the data sets its version.
            ServerData data = mState.Data;
            return mState.DataVersion.Ticks.ToString();
        }

        /// <summary>
        /// The users, hierarchies, roles and deputies are read again from the data file.
        /// </summary>
        public void ClearSecurityCache()
        {
            mState.Reload((data, file) =>
            {
                data.Users = file.Users;
                data.Nodes = file.Nodes;
                data.Roles = file.Roles;
                data.Deputies = file.Deputies;
            });
        }

        public List<SecurableCommandID> GetNISPermissions(string sessionID)
        {
            return GetNISPermissions(sessionID, mState.GetSession(sessionID).UserID);
        }

        public List<SecurableCommandID> GetNISPermissions(string sessionID, int userID)
        {
            mState.GetSession(sessionID);
            return StaticRoles(mState.Data.GetUser(userID)).SelectMany(r => r.Commands).Distinct().ToList();
        }

        public Hashtable GetDeputisedPermissions(string sessionID, int userID)
        {
            mState.GetSession(sessionID);
            Hashtable deputised = new Hashtable();
            foreach (DeputyData deputy in ActiveDeputies(userID))
            {
                foreach (SecurableCommandID cmd in deputy.Commands)
                {
                    if (!deputised.Contains(cmd))
                        deputised[cmd] = new ArrayList();
                    ArrayList deputors = (ArrayList)deputised[cmd];
                    if (!deputors.Contains(deputy.DeputorID))
                        deputors.Add(deputy.DeputorID);
                }
            }
            return deputised;
        }

        public List<int> GetActiveDeputorIDs(string sessionID, int userID, SecurableCommandID cmd)
        {
            mState.GetSession(sessionID);
            return ActiveDeputies(userID).Where(d => d.Commands.Contains(cmd)).Select(d => d.DeputorID).Distinct().ToList();
        }

        public Hashtable GetDynamicRoleDefinitions(string sessionID, SecurableObjectType objectType)
        {
            mState.GetSession(sessionID);
            Hashtable definitions = new Hashtable();
            foreach (RoleData role in DynamicRoles(objectType))
            {
                role.Definition.ID = role.ID;
                definitions[role.ID] = role.Definition;
            }
            return definitions;
        }

        /// <summary>
        /// The dynamic roles of the type that have a condition to match.
        /// </summary>
        public List<int> DynamicRolesToEvaluate(string sessionID, SecurableObjectType objectType)
        {
            mState.GetSession(sessionID);
            return DynamicRoles(objectType).Where(r => r.Definition.MatchConditions != null && r.Definition.MatchConditions.Count > 0).Select(r => r.ID).ToList();
        }

        /// <summary>
        /// The commands of the matched dynamic roles.
        /// </summary>
        public List<SecurableCommandID> GetUnconditionalInstanceSpecificPermissions(string sessionID, SecurableObjectType objectType, int userID, int instanceID, List<int> dynamicRoleIDs)
        {
            mState.GetSession(sessionID);
            return DynamicRoles(objectType).Where(r => dynamicRoleIDs.Contains(r.ID)).SelectMany(r => r.Commands).Distinct().ToList();
        }

        /// <summary>
        /// The rules on the type of the user's static roles and of the matched dynamic roles.
        /// </summary>
        public DynamicStateDefinition[] GetConditionalInstanceSpecificPermissions(string sessionID, SecurableObjectType objectType, int userID, int instanceID, List<int> dynamicRoleIDs)
        {
            mState.GetSession(sessionID);
            return StaticRoles(mState.Data.GetUser(userID)).Where(r => r.ObjectType == objectType)
                .Concat(DynamicRoles(objectType).Where(r => dynamicRoleIDs.Contains(r.ID)))
                .SelectMany(r => r.Rules).ToArray();
        }

        /// <summary>
        /// The path of the user's department; empty when the user has none.
        /// </summary>
        public string GetUserDepartmentPath(string sessionID, int userID)
        {
            mState.GetSession(sessionID);
            return mState.Data.GetPath(DepartmentTable, mState.Data.GetUser(userID).DepartmentID);
        }

        public string GetHierarchicalPath(string sessionID, string sourceTable, int objectID)
        {
            return mState.Data.GetPath(sourceTable, objectID, mState.GetSession(sessionID).Info.ConnectionID);
        }

        /// <summary>
        /// Every department under the given one, at any depth; none under an unknown one.
        /// </summary>
        public int[] GetChildDepartmentIDs(string sessionID, int deptID)
        {
            mState.GetSession(sessionID);
            ServerData data = mState.Data;
            string path = data.GetPath(DepartmentTable, deptID) + "\\";
            if (path == "\\")
                return new int[0];
            return data.Nodes.Where(n => n.Table == DepartmentTable && data.GetPath(DepartmentTable, n.ID).StartsWith(path, StringComparison.Ordinal))
                .Select(n => n.ID).ToArray();
        }

        /// <summary>
        /// The session user's rules that grant the command, as XmlSerializer writes them.
        /// </summary>
        public string[] GetStateDefForStaticPermission(string sessionID, SecurableCommandID securableCommandID)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(DynamicStateDefinition));
            return StaticRoles(mState.GetSessionUser(sessionID)).SelectMany(r => r.Rules)
                .Where(rule => rule.AppliedToSecurableCommand == securableCommandID)
                .Select(rule =>
                {
                    StringWriter writer = new StringWriter();
                    serializer.Serialize(writer, rule);
                    return writer.ToString();
                }).ToArray();
        }

        /// <summary>
        /// The dynamic roles that grant the command, outright or by a rule.
        /// </summary>
        public List<int> GetDynamicRolesWithPermission(string sessionID, SecurableCommandID cmd)
        {
            mState.GetSession(sessionID);
            return mState.Data.Roles.Where(r => r.Definition != null && (r.Commands.Contains(cmd) || r.Rules.Any(rule => rule.AppliedToSecurableCommand == cmd)))
                .Select(r => r.ID).ToList();
        }
    }
}
