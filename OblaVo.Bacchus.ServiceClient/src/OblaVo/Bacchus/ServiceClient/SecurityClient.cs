/*
 * Works out which securable commands a user may run, both globally and on a given object, by
 * combining calls to the remote security server with local matching and static caches. Global
 * permissions come straight from the server. Object permissions come from dynamic roles and
 * conditional state definitions, whose match conditions IsMatch tests against the object's
 * properties. They are then widened by implied permissions and by deputisation, and filtered by
 * the session's licence type. The connection-based overload also merges permissions found on the
 * object's children and ancestors. Server results live in static dictionaries, each with its own
 * lock, so every instance shares them.
 */
using System;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting;
using System.Security;
using System.Security.Cryptography;

//this project's references
using BacchusServiceClient;

//other project's references
using OblaVo.Bacchus.Security.Common;
using OblaVo.Bacchus.BusinessObjects.Security;

namespace OblaVo.Bacchus.ServiceClient
{
    /// <summary>
    /// Summary description for SecurityClient.
    /// </summary>
    public sealed class SecurityClient : IDisposable
    {
        #region Variables

        // used locking objects for thread synchronization
        private static volatile SecurityClient instance;
        /// <summary>
        /// Taken only by GetInstance while creating the singleton. Because instance is volatile,
        /// the unlocked first read in GetInstance sees either null or a finished object.
        /// </summary>
        private static object padlock = new object();

        /// <summary>
        /// Each static dictionary below has its own lock object, and every read or write of that
        /// dictionary happens inside its paired lock. The pairs are nispCache with this one,
        /// keyTypeCache with keyTypeCacheSyncRoot, nisCache with nisCacheSyncRoot, depCache with
        /// depCacheSynchRoot, statePermsCache with statePermsCacheSyncRoot, uisCache with
        /// uisCacheSynchRoot, udpCache with udpCacheSyncRoot, drdCache with
        /// mDynamicRoleDefinitionsSyncRoot, drteCache with drteCacheSyncRoot, hierPathCache with
        /// hierPathCacheSynchRoot, and deptPathCache with deptPathCacheSynchRoot.
        /// </summary>
        private static readonly object nispCacheSynchRoot = new object();
        /// <summary>
        /// Maps a session ID to the session's licence type. Both licence-filtering
        /// GetInstanceSpecificPermissions overloads read it, so the session info is fetched once
        /// per session for them.
        /// </summary>
        private static readonly Dictionary<string, CountableKeyType> keyTypeCache = new Dictionary<string, CountableKeyType>();
        private static readonly object keyTypeCacheSyncRoot = new object();
        private static readonly object nisCacheSyncRoot = new object();
        /// <summary>
        /// Maps the session ID followed by the user ID to that user's department path from the
        /// server. For example, session "S" and user 7 give the key "S7".
        /// </summary>
        private static readonly Dictionary<string, string> udpCache = new Dictionary<string, string>();
        private static readonly object depCacheSynchRoot = new object();
        private static readonly object statePermsCacheSyncRoot = new object();
        private static readonly object uisCacheSynchRoot = new object();
        private static readonly object udpCacheSyncRoot = new object();
        private static readonly object mDynamicRoleDefinitionsSyncRoot = new object();
        private static readonly object drteCacheSyncRoot = new object();
        private static readonly object hierPathCacheSynchRoot = new object();
        private static readonly object deptPathCacheSynchRoot = new object();

        /// <summary>
        /// Set by the first Dispose call. Later calls find it set and skip clearing the singleton
        /// again.
        /// </summary>
        private bool mDisposed = false;

        /// <summary>
        /// Holds the conditional state definitions returned by the server. The key is the session
        /// ID, user ID, object type and joined dynamic role IDs, built in
        /// GetConditionalInstanceSpecificPermissions_Cached.
        /// </summary>
        private static Dictionary<string, DynamicStateDefinition[]> statePermsCache = new Dictionary<string, DynamicStateDefinition[]>();
        /// <summary>
        /// Holds one deputisation table per session and user. Each Hashtable maps a
        /// SecurableCommandID to an ArrayList of deputor user IDs, which is how
        /// GetAllUniqueDeputors and CommandDeputisedByDeputor read it.
        /// </summary>
        private static Dictionary<string, Hashtable > depCache = new Dictionary<string, Hashtable>();
        /// <summary>
        /// Holds unconditional instance permissions under the same key form as statePermsCache. The
        /// private GetInstanceSpecificPermissions copies the list before adding to it, so cached
        /// lists keep their server contents.
        /// </summary>
        private static Dictionary<string, List<SecurableCommandID>> uisCache = new Dictionary<string, List<SecurableCommandID>>();
        /// <summary>
        /// Holds the server's non-instance-specific list as received, without licence filtering.
        /// nisCache, by contrast, holds licence-filtered arrays keyed by the session ID alone or by
        /// the session ID followed by the user ID.
        /// </summary>
        private static readonly Dictionary<string, List<SecurableCommandID>> nispCache = new Dictionary<string, List<SecurableCommandID>>();
        private static readonly Dictionary<string, SecurableCommandID[]> nisCache = new Dictionary<string, SecurableCommandID[]>();
        /// <summary>
        /// Keyed by "connection:table:id". The session is not part of the key, so sessions on the
        /// same connection share paths.
        /// </summary>
        private static readonly Dictionary<string, string> hierPathCache = new Dictionary<string, string>();
        /// <summary>
        /// Keyed by connection ID and department ID. It sits in front of hierPathCache for the IDs
        /// that DepartmentMatchFound parses.
        /// </summary>
        private static readonly Dictionary<Tuple<string, int>, string> deptPathCache = new Dictionary<Tuple<string, int>, string>();
        /// <summary>
        /// Keyed by the session ID followed by the object type's name, such as "SIncident". Each
        /// value maps a dynamic role ID to its DynamicStateDefinition.
        /// </summary>
        private static readonly Dictionary<string, Hashtable> drdCache = new Dictionary<string, Hashtable>();
        /// <summary>
        /// Uses the same key form as drdCache. Each value is the list of role IDs that
        /// GetDynamicRoleIDs actually evaluates.
        /// </summary>
        private static readonly Dictionary<string, List<int>> drteCache = new Dictionary<string, List<int>>();

        /// <summary>
        /// Holds compiled property getters keyed by runtime type and property name, with one
        /// dictionary per result type. They are ConcurrentDictionary instances, so the getter
        /// readers take no lock.
        /// </summary>
        private static ConcurrentDictionary<Tuple<Type, string>, GetHandler> intPropGetterCache = new ConcurrentDictionary<Tuple<Type, string>, GetHandler>();
        private static ConcurrentDictionary<Tuple<Type, string>, GetHandler> boolPropGetterCache = new ConcurrentDictionary<Tuple<Type, string>, GetHandler>();
        private static ConcurrentDictionary<Tuple<Type, string>, GetHandler> stringPropGetterCache = new ConcurrentDictionary<Tuple<Type, string>, GetHandler>();
        #endregion
        #region Constructor


        /// <summary>
        /// Creates the single instance on first use. After Dispose has cleared the field, the next
        /// call builds a fresh instance. The static caches are not tied to an instance, so they
        /// carry over unchanged.
        /// </summary>
        public static SecurityClient GetInstance()
        {
            // Support multithreaded applications through
            // 'Double checked locking pattern' (perf and #memory barriers issue.
            // see http://msdn.microsoft.com/msdnmag/issues/04/06/C20/default.aspx 
            // Singleton (Design Patterns in C#)
            if (instance == null)
            {
                lock (padlock)
                {
                    // Rechecked under the lock because another thread may have created the
                    // instance between the first check and acquiring padlock. Without this check,
                    // both threads would construct one.
                    if (instance == null)
                    {
                        instance = new SecurityClient();
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// Private, so GetInstance is the only way to obtain an instance. An instance holds no
        /// state of its own beyond mDisposed; all caches are static.
        /// </summary>
        private SecurityClient()
        {
        }

        #endregion
        #region IDisposable

        public void Dispose()
        {
            // Passing true takes the branch that clears the static singleton. Suppressing
            // finalization keeps the finalizer from running Dispose(false) later.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With disposing true, the static instance field is set to null so GetInstance starts
        /// over. The finalizer passes false, which only marks the object disposed and leaves the
        /// field alone. mDisposed is assigned on every call, including repeated ones.
        /// </summary>
        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!mDisposed)
            {
                if (disposing)
                {
                    if (instance != null)
                    {
                        instance = null;
                    }
                }
            }
            mDisposed = true;
        }

        /// <summary>
        /// Use C# destructor syntax for finalization code.
        /// This destructor will run only if the Dispose method
        /// does not get called.
        /// It gives your base class the opportunity to finalize.
        /// Do not provide destructors in types derived from this class.
        /// </summary>
        ~SecurityClient()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        #endregion
        #region Public Methods

        public string GetLDAPCommonName(string windowsAccount)
        {
            // No local caching: each call goes through the default proxy to the security server.
            return ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetLDAPCommonName(windowsAccount);
        }

        public string GetLDAPAccountName(string windowsAccount)
        {
            return ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetLDAPAccountName(windowsAccount);
        }

        public string LatestStaticPermissionsVersion(string sessionID)
        {
            // Forwarded to the server on every call. Nothing here compares the result against the
            // cached permissions.
            return ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().LatestStaticPermissionsVersion(sessionID);
        }

        public void ClearSecurityCache()
        {
            // Only the server-side cache is cleared. None of the static dictionaries in this class
            // lose entries, and no code in this class removes entries from them.
            ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().ClearSecurityCache();
        }
        
        /// <summary>
        /// Gets and caches the non-instance specific permissions of the user
        /// </summary>
        /// <param name="sessionID">The sessionID for the user</param>
        /// <param name="userID">The user accessing the object</param>

        public SecurableCommandID[] GetNonInstanceSpecificPermissions(string sessionID, int userID)
        {
            // The lock is held across both server calls. Concurrent callers for any key wait, and
            // a given key is fetched from the server only once.
            lock (nisCacheSyncRoot)
            {
                // The key is the session ID followed by the user ID, for example "S" and 42 giving
                // "S42". This overload shares nisCache with the session-only overload, which uses
                // the bare session ID as its key.
                if (!nisCache.ContainsKey(sessionID + userID))
                {
                    // The licence type is taken from the session, not from userID. When
                    // EvaluateDeputies asks for a deputor's permissions, the filter still uses the
                    // current session's type.
                    CountableKeyType sessionType = ApplicationServerClientProxy.DefaultInstance().GetSessionInfo(sessionID).SessionType;
                    SecurableCommandID[] perms = ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetNISPermissions(sessionID, userID).ToArray();
                    // Filtering happens before caching, so every cached array is already
                    // restricted by licence, and the filter runs only on a miss.
                    perms = LicenceRestrictions.FilterSecurableCommands(perms, sessionType);
                    nisCache.Add(sessionID + userID, perms);
                }
                return nisCache[sessionID + userID];
            }
        }

        /// <summary>
        /// Caches the server's list unfiltered, in a dictionary separate from nisCache. On a hit it
        /// hands back the very List stored in the cache, so a caller that changes the list changes
        /// later results.
        /// </summary>
        List<SecurableCommandID> GetNISPermissions_Cached(string sessionID, int userID)
        {
            List<SecurableCommandID> result;

            lock (nispCacheSynchRoot)
            {
                if (!nispCache.ContainsKey(sessionID + userID))
                {
                    result = ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetNISPermissions(sessionID, userID);
                    nispCache.Add(sessionID + userID, result);
                }
                else
                {
                    result = nispCache[sessionID + userID];
                }
            }

            return result;
        }

        /// <summary>
        /// Gets and caches the non-instance specific permissions of the session's user
        /// </summary>
        /// <param name="sessionID">The sessionID for the user</param>

        public SecurableCommandID[] GetNonInstanceSpecificPermissions(string sessionID)
        {
            // The server works out the user from the session itself. The result is cached under
            // the bare session ID, and CanView relies on this overload.
            lock (nisCacheSyncRoot)
            {
                if (!nisCache.ContainsKey(sessionID))
                {
                    CountableKeyType sessionType = ApplicationServerClientProxy.DefaultInstance().GetSessionInfo(sessionID).SessionType;
                    SecurableCommandID[] perms = ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetNISPermissions(sessionID).ToArray();
                    perms = LicenceRestrictions.FilterSecurableCommands(perms, sessionType);
                    nisCache.Add(sessionID, perms);
                }
                return nisCache[sessionID];
            }
        }

        /// <summary>
        /// Runs the full evaluation with deputies and then filters by the session's licence type.
        /// GetPermissionsFromChildren also uses this overload for each child node.
        /// </summary>
        public SecurableCommandID[] GetInstanceSpecificPermissions(string sessionID, object objToExamine, SecurableObjectType objectType, int userID, int instanceID)
        {
            SecurableCommandID[] perms = GetInstanceSpecificPermissions(sessionID, objToExamine, objectType, userID, instanceID, true);

            CountableKeyType sessionType;

            lock (keyTypeCacheSyncRoot)
            {
                // The session type is fetched on the first call for a session and then reused. The
                // connection-based overload reads and fills the same cache.
                if (!keyTypeCache.ContainsKey(sessionID))
                {
                    sessionType = ApplicationServerClientProxy.DefaultInstance().GetSessionInfo(sessionID).SessionType;
                    keyTypeCache.Add(sessionID, sessionType);
                }
                else
                {
                    sessionType = keyTypeCache[sessionID];
                }
            }

            return LicenceRestrictions.FilterSecurableCommands(perms, sessionType);
        }

        /// <summary>
        /// Builds the last part of the permission cache keys by writing every ID followed by "/".
        /// For example, [3, 12] gives "3/12/" and an empty list gives "". IDs keep their list
        /// order, so the same roles in another order give another key.
        /// </summary>
        private string Join(List<int> list)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                sb.Append(list[i].ToString());
                sb.Append("/");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Order matters here. Dynamic roles are matched first because both permission queries are
        /// keyed and fetched by the matched role IDs. Conditional states are then tested against
        /// the object, implications are expanded, and deputisation comes last, so commands the user
        /// already holds or implies are not sought from deputors. When checkDeputies is false, no
        /// deputy step runs, which stops deputors from pulling in their own deputors.
        /// </summary>
        private SecurableCommandID[] GetInstanceSpecificPermissions(string sessionID, object objToExamine, SecurableObjectType objectType, int userID, int instanceID, bool checkDeputies)
        {
            SessionInfo session = ApplicationServerClientProxy.DefaultInstance().GetSessionInfo(sessionID);
            // Fetched once per session and user. The same path is used for both dynamic-role
            // matching and conditional-state matching below.
            string UserDepartmentPath = GetUserDepartmentPath_Cached(sessionID, userID);

            // Returns the IDs of the dynamic roles whose state definitions match this object. Both
            // permission caches below use these IDs as part of their key.
            List<int> dynamicRoleIDs = GetDynamicRoleIDs(objToExamine
                                                        , sessionID
                                                        , session.ConnectionID
                                                        , objectType
                                                        , userID
                                                        , UserDepartmentPath);

            // Distinct().ToList() builds a new list, so the additions below never touch the List
            // stored in uisCache, and duplicate commands from the server are dropped.
            List<SecurableCommandID> perms = GetUnconditionalInstanceSpecificPermissions_Cached(sessionID
                                                                                             , userID
                                                                                             , objectType
                                                                                             , dynamicRoleIDs
                                                                                             , instanceID).Distinct().ToList();

            // Copied into a new list only to use ForEach. The cached array itself is not changed.
            List<DynamicStateDefinition> stateDefsWithCondition = new List<DynamicStateDefinition>(GetConditionalInstanceSpecificPermissions_Cached(sessionID
                                                                                                                                , userID
                                                                                                                                , objectType
                                                                                                                                , dynamicRoleIDs
                                                                                                                                , instanceID));


            stateDefsWithCondition.ForEach(p =>
                {
                    // Each matching state definition grants its single AppliedToSecurableCommand.
                    // A command that is already present is not added twice.
                    if (IsMatch(objToExamine, p, sessionID, session.ConnectionID, userID, UserDepartmentPath))
                    {
                        if(!perms.Contains(p.AppliedToSecurableCommand))
                            perms.Add(p.AppliedToSecurableCommand);
                    }
                });

            //expand the list of permissions, so that if any of the existing perms are implicit
            //due to another permission missing from list, we insert the missing perms
            // The index loop also visits the permissions appended inside it, so implications are
            // followed transitively.
            for (int i = 0; i < perms.Count; i++)
                {
                    // Contains stops a command being appended twice, so the loop ends once no new
                    // implications appear. For example, with perms [A], where A implies B and B
                    // implies C, pass 0 appends B, pass 1 appends C, and pass 2 adds nothing.
                    List<SecurableCommandID> implies = new List<SecurableCommandID>(ImpliedPermissions.GetImpliedPermissions(perms[i]));
                    implies.ForEach(j =>
                        {
                            if (!perms.Contains(j))
                                perms.Add(j);
                        });
                }

            //now look for users that have permission to operate on behalf of this user (deputised users)
            //and include whatever permissions they have that this user should also have

            if (checkDeputies)
                EvaluateDeputies(sessionID, userID, objToExamine, objectType, instanceID, perms);

            // The array keeps the order in which commands were added: unconditional, then
            // conditional, then implied, then deputised.
            return perms.ToArray();
        }

        /// <summary>
        /// Adds to perms in place. The server's table lists, for each command, the users who
        /// deputise it to this user. For example, take the table {CanOpenIncident: [42],
        /// CanSaveIncident: [42, 55]} when perms already has CanOpenIncident. The candidates are
        /// then 42 and 55. If deputor 42 holds CanSaveIncident, it is added, and deputor 55 then
        /// adds nothing new.
        /// </summary>
        private void EvaluateDeputies(string sessionID, int userID, object objToExamine, SecurableObjectType objectType, int instanceID, List<SecurableCommandID> perms)
        {
            //get the deputy information for the user
            Hashtable deputyInfo = GetDeputies(sessionID, userID);

            // With no deputisation there is nothing to add, and the server calls for deputor
            // permissions are skipped.
            if (deputyInfo.Count == 0)
                return;

            //find all unique deputors that are meant to provide
            //permissions that this user does not have or lacks within
            //this context.  In order to ascertain this see if perms contains any of 
            //the permissions defined in the deputisation list.  For any
            //permissions not matched, create a key. Once finished examining the
            //list of permissions, the dictionary should contain the keys of unique
            //users deputised by this user
            List<int> uniqueDeputors = GetAllUniqueDeputors(deputyInfo, perms);

            //for every deputor, build the lists of all the permissions
            //that the deputor has: the non-instance specific permissions
            //plus the instance specific ones, and add those that are deputised.

            foreach (int deputorID in uniqueDeputors)
            {
                //Non-instance specific...
                List<SecurableCommandID> deputorPerms = new List<SecurableCommandID>();
                // The deputor's global permissions come from the two-argument overload, which is
                // licence-filtered and cached per session and deputor. The instance permissions
                // that follow pass checkDeputies as false, so a deputor's own deputors are never
                // followed.
                deputorPerms.AddRange(GetNonInstanceSpecificPermissions(sessionID, deputorID));
                //...plus Instance-specific...
                deputorPerms.AddRange(GetInstanceSpecificPermissions(sessionID, objToExamine, objectType, deputorID, instanceID, false));

                //for every permission, check the corresponding list of deputors, if one of the deputors
                //in the list == deputorID then add it

                for (int i = 0; i < deputorPerms.Count; i++)
                {
                    SecurableCommandID cmd = deputorPerms[i];
                    // A deputor's command is copied only when the user still lacks it and the
                    // table lists this deputor against that command. Other commands the deputor
                    // holds are not shared.
                    if (!perms.Contains(cmd) && CommandDeputisedByDeputor(deputyInfo, deputorID, cmd))
                        perms.Add(cmd);
                }
            }
        }

        private bool CommandDeputisedByDeputor(Hashtable deputyInfo, int deputorID, SecurableCommandID cmd)
        {
            // Hashtable.Contains tests the keys. ArrayList.Contains compares the boxed ints by
            // value, so a freshly boxed deputorID still matches.
            return deputyInfo.Contains(cmd)
                && (deputyInfo[cmd] as ArrayList).Contains(deputorID);
        }

        /// <summary>
        /// Collects deputor IDs in the order they are first met while enumerating the Hashtable,
        /// whose key order is unspecified. Commands the user already has are skipped, so deputors
        /// listed only against those commands are never queried.
        /// </summary>
        private List<int> GetAllUniqueDeputors(Hashtable deputyInfo, List<SecurableCommandID> permissionsToIgnore)
        {
            List<int> uniqueDeputors = new List<int>();

            foreach (SecurableCommandID id in deputyInfo.Keys)
            {
                if (permissionsToIgnore.Contains(id))
                    continue;

                ArrayList list = deputyInfo[id] as ArrayList;

                // Each table value must be an ArrayList holding ints. Any other value makes the
                // cast or the enumeration throw.
                foreach (int deputor in list.Cast<int>().Where(deputor => !uniqueDeputors.Contains(deputor)))
                {
                    uniqueDeputors.Add(deputor);
                }
            }

            return uniqueDeputors;
        }

        /// <summary>
        /// Cached per session and user. EvaluateDeputies reads Count on the result directly, so the
        /// server's table must not be null.
        /// </summary>
        private Hashtable GetDeputies(string sessionID, int userID)
        {
            Hashtable result;

            lock (depCacheSynchRoot)
            {
                if (!depCache.ContainsKey(sessionID + userID))
                {
                    result = ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetDeputisedPermissions(sessionID, userID);
                    depCache.Add(sessionID + userID, result);
                }
                else
                {
                    result = depCache[sessionID + userID];
                }
            }

            return result;
        }

        private DynamicStateDefinition[] GetConditionalInstanceSpecificPermissions_Cached(string sessionID, int userID, SecurableObjectType objectType, List<int> dynamicRoleIDs, int instanceID)
        {
            // For session "S", user 7, type Incident and roles [3, 12], the key is
            // "S7Incident3/12/", since an enum name is printed for a defined value.
            string key = sessionID + userID + objectType + Join(dynamicRoleIDs);

            DynamicStateDefinition[] result;

            lock (statePermsCacheSyncRoot)
            {
                if (!statePermsCache.ContainsKey(key))
                {
                    // On a miss the server is called while the lock is held, so concurrent misses
                    // on this cache run one after another.
                    result = ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetConditionalInstanceSpecificPermissions(sessionID, objectType, userID, instanceID, dynamicRoleIDs);
                    statePermsCache.Add(key, result);
                }
                else
                {
                    result = statePermsCache[key];
                }
            }

            return result;
        }

        private List<SecurableCommandID> GetUnconditionalInstanceSpecificPermissions_Cached(string sessionID, int userID, SecurableObjectType objectType, List<int> dynamicRoleIDs, int instanceID)
        {
            // Same key form as the conditional cache, but stored in a separate dictionary under
            // its own lock.
            string key = sessionID + userID + objectType + Join(dynamicRoleIDs);

            List<SecurableCommandID> result;
            
            lock (uisCacheSynchRoot)
            {
                if (!uisCache.ContainsKey(key))
                {
                    result = ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetUnconditionalInstanceSpecificPermissions(sessionID, objectType, userID, instanceID, dynamicRoleIDs);
                    uisCache.Add(key, result);
                }
                else
                {
                    result = uisCache[key];
                }
            }

            return result;
        }

        /// <summary>
        /// Static because it only touches the static cache and the proxy. Its result is the path
        /// that dynamic and conditional matching compare object departments against.
        /// </summary>
        private static string GetUserDepartmentPath_Cached(string sessionID, int userID)
        {
            string result;

            lock (udpCacheSyncRoot)
            {
                if (!udpCache.ContainsKey(sessionID + userID))
                {
                    result = ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetUserDepartmentPath(sessionID, userID);
                    udpCache.Add(sessionID + userID, result);
                }
                else
                {
                    result = udpCache[sessionID + userID];
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the session's global permissions first. Only if the command is absent there does
        /// it ask the object itself.
        /// </summary>
        public bool CanView(string sessionID, object objectToQuery, SecurableCommandID viewCommand)
        {
            bool result = false;

            //get the non-instance specific permission IDs
            SecurableCommandID[] perms = GetNonInstanceSpecificPermissions(sessionID);

            // A linear scan. It stops at the first entry equal to viewCommand.
            foreach (SecurableCommandID cmd in perms)
            {
                if (cmd == viewCommand)
                {
                    result = true;
                    break;
                }
            }

            if (result == false)
            {
                //get the instance-specific permission ids 
                Type t = objectToQuery.GetType();

                // The object must have a public method named HasSecurableCommand that takes the
                // command and returns bool. If GetMethod finds none, method is null and Invoke
                // throws.
                MethodInfo method = t.GetMethod("HasSecurableCommand");
                object[] param = new object[] { viewCommand };
                result = (bool)method.Invoke(objectToQuery, param);
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Starts from the server's definitions and its shorter list of roles worth evaluating,
        /// both cached per session and object type. It keeps each role whose definition IsMatch
        /// accepts for this object and user.
        /// </summary>
        private List<int> GetDynamicRoleIDs(object objToExamine, string sessionID, string connectionID, SecurableObjectType objectType, int userIDToMatch, string userDeptPathToMatch)
        {
            Hashtable dynamicRoleDefinitions;

            lock (mDynamicRoleDefinitionsSyncRoot)
            {
                // For session "S" and object type Incident, the key is "SIncident".
                if (!drdCache.ContainsKey(sessionID + objectType))
                {
                    dynamicRoleDefinitions = ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetDynamicRoleDefinitions(sessionID, objectType);
                    drdCache.Add(sessionID + objectType, dynamicRoleDefinitions);
                }
                else
                {
                    dynamicRoleDefinitions = drdCache[sessionID + objectType];
                }
            }

            //get the list of dynamic roles to examine.  This is not ALL the dynamic roles that have been defined, rather
            //it only returns the necessary items from that list - that is, within the conditions specified for dynamic roles
            //whether this one is matched enough to evaluate it or not.  At least a match must be made against one of the conditions in
            //the StateDefinition

            List<int> rolesToEvaluate;

            lock (drteCacheSyncRoot)
            {
                if (!drteCache.ContainsKey(sessionID + objectType))
                {
                    rolesToEvaluate = ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().DynamicRolesToEvaluate(sessionID, objectType);
                    drteCache.Add(sessionID + objectType, rolesToEvaluate);
                }
                else
                {
                    rolesToEvaluate = drteCache[sessionID + objectType];
                }
            }

            List<int> dynamicRoleIDs = new List<int>();

            // A role ID in rolesToEvaluate with no entry in the definitions table yields null from
            // the Hashtable indexer. IsMatch returns false for null, so that role is dropped.
            for (int i = 0; i < rolesToEvaluate.Count; i++)
            {
                DynamicStateDefinition sd = (DynamicStateDefinition)dynamicRoleDefinitions[rolesToEvaluate[i]];
                // Matched IDs keep the order of rolesToEvaluate. Join turns that order into the
                // permission cache keys.
                if (IsMatch(objToExamine, sd, sessionID, connectionID, userIDToMatch, userDeptPathToMatch))
                    dynamicRoleIDs.Add(sd.ID);
            }
            return dynamicRoleIDs;
        }

        /// <summary>
        /// Returns the server's path for one row of sourceTable. For connection "C1", table
        /// "yDepartment" and ID 12, the key is "C1:yDepartment:12", so every session on that
        /// connection reuses the path.
        /// </summary>
        private static string GetHierarchicalPath(string sessionID, string connectionID, string sourceTable, int objectID)
        {
            string hierPath;
            string cachekey = string.Format("{0}:{1}:{2}", connectionID, sourceTable, objectID);

            lock (hierPathCacheSynchRoot)
            {
                if (!hierPathCache.ContainsKey(cachekey))
                {
                    hierPath = ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetHierarchicalPath(sessionID, sourceTable, objectID);
                    hierPathCache.Add(cachekey, hierPath);
                }
                else
                {
                    hierPath = hierPathCache[cachekey];
                }
            }
            
            return hierPath;
        }

        /// <summary>
        /// Non static since we need to build the hierachical path by hitting the server
        /// </summary>
        private bool IsMatch(object objToCheck, DynamicStateDefinition stateDef, string sessionID, string connectionID, int userIDToMatch, string userDeptPathToMatch)
        {
            // result becomes true when any condition matches, and allMatch becomes false when any
            // condition fails. OrOperator picks between them at the end. With an empty condition
            // list, an AND definition matches and an OR definition does not. A condition that fits
            // none of the branches below changes neither flag.
            bool result = false;
            bool allMatch = true;

            // A missing definition or condition list never matches, whatever the operator.
            if (stateDef == null || stateDef.MatchConditions == null)
                return false;

            int fieldValue;
            string sourceTablePath;

            foreach (DynamicStateDefinition.MatchCondition condition in stateDef.MatchConditions)
            {
                //tempfix, we're not setting department on the def etc..
                if ((condition.PropertyName == "DepartmentID" || condition.PropertyName == "RaisedAgainstDepartmentID"))
                {
                    // This writes to the condition object itself, so the change stays on any
                    // cached definition that holds it. It only takes effect when MatchUserID and
                    // MatchDepartmentID are both false, because those branches are tested first.
                    // MatchValue must then parse as an int in the hierarchical branch.
                    condition.MatchHierarchicalField = true;
                    condition.HierarchicalFieldSourceTable = "yDepartment";
                }

                if (condition.MatchUserID)
                {
                    // The default -1 stands for an unreadable property. It can only equal
                    // userIDToMatch if that is also -1.
                    fieldValue = -1;

                    fieldValue = GetPropertyInt(objToCheck, condition.PropertyName, fieldValue);

                    if (fieldValue.Equals(userIDToMatch))
                        result = true;
                    else
                        allMatch = false;
                }
                else if (condition.MatchDepartmentID)
                {
                    // Compares the object's department with the user's own department path. The
                    // two named properties hold comma-separated ID lists read as strings, while
                    // any other property is read as a single department ID.
                    string fieldValueString = string.Empty;

                    switch (condition.PropertyName)
                    {
                        case "DocumentRelatedDepartmentID":
                            fieldValueString = GetPropertyString(objToCheck, condition.PropertyName, fieldValueString);
                            if (DepartmentMatchFound(fieldValueString, userDeptPathToMatch, sessionID, connectionID))
                                result = true;
                            else
                                allMatch = false;
                            break;
                        case "ScopeDepartmentID":
                            fieldValueString = GetPropertyString(objToCheck, condition.PropertyName, fieldValueString);
                            if (DepartmentMatchFound(fieldValueString, userDeptPathToMatch, sessionID, connectionID))
                                result = true;
                            else
                                allMatch = false;
                            break;
                        default:
                            // An unreadable property leaves fieldValue at -1 and fieldPath empty.
                            // An empty fieldPath fails both the full-path and the sub-path test
                            // against a non-empty user path.
                            fieldValue = -1;
                            string fieldPath = "";

                            fieldValue = GetPropertyInt(objToCheck, condition.PropertyName, fieldValue);

                            if (fieldValue != -1)
                                fieldPath = GetHierarchicalPath(sessionID, connectionID, "yDepartment", fieldValue);

                            string matchValuePath = userDeptPathToMatch;

                            // A user with no department path fails this condition outright.
                            if (!matchValuePath.Equals(""))
                            {
                                //or to match full path or sub only
                                if (condition.UseFullPath)
                                {
                                    // Full-path mode needs the object's department to be exactly
                                    // the user's department.
                                    if (matchValuePath == fieldPath)
                                        result = true;
                                    else
                                        allMatch = false;
                                }
                                else
                                {
                                    // Sub-path mode accepts the user's department or anything
                                    // below it. For a user path "\4", the field "\4\9" becomes
                                    // "\4\9\", which starts with "\4\", so it matches. The field
                                    // "\45" becomes "\45\", so it does not.
                                    fieldPath += "\\";
                                    matchValuePath += "\\";
                                    if (fieldPath.IndexOf(matchValuePath) == 0)
                                        result = true;
                                    else
                                        allMatch = false;
                                }
                            }
                            else
                                allMatch = false;
                            break;
                    }
                    
                }
                else if (condition.MatchHierarchicalField)
                {
                    // Compares the object's row with the row that MatchValue names, both resolved
                    // as paths in HierarchicalFieldSourceTable. A MatchValue that is not an
                    // integer makes Int32.Parse throw out of IsMatch.
                    fieldValue = -1;
                    string fieldPath = "";
                    sourceTablePath = "";

                    fieldValue = GetPropertyInt(objToCheck, condition.PropertyName, fieldValue);

                    if (fieldValue != -1)
                        fieldPath = GetHierarchicalPath(sessionID, connectionID, condition.HierarchicalFieldSourceTable, fieldValue);

                    sourceTablePath = GetHierarchicalPath(sessionID
                                                          , connectionID
                                                          , condition.HierarchicalFieldSourceTable
                                                          , Int32.Parse(condition.MatchValue));

                    //check to see can we match to full path or sub only
                    if (condition.UseFullPath)
                    {
                        //check for full path
                        if (fieldPath.Equals(sourceTablePath))
                            result = true;
                        else
                            allMatch = false;
                    }
                    else
                    { 
                        //just do sub path
                        //add in the backslashes first
                        fieldPath += "\\";
                        sourceTablePath += "\\";
                        // Adding the separator to both sides makes this a whole-segment prefix
                        // test, in the same way as the department sub-path test above.
                        if (fieldPath.IndexOf(sourceTablePath) == 0)
                            result = true;
                        else
                            allMatch = false;             
                    }
                    
                }                
                else
                {
                    // Here the two department-list properties are compared against the fixed
                    // department named by MatchValue, not the user's department. Any other
                    // property is compared by its declared ValueType.
                    String objFieldValue = String.Empty;
                    
                    if (condition.PropertyName == "DocumentRelatedDepartmentID")
                    {
                        int deptID = -1;
                        string deptPath = "";

                        // A MatchValue that does not parse leaves deptID at -1 and deptPath empty,
                        // which DepartmentMatchFound matches to no department.
                        try
                        {
                            deptID = Int32.Parse(condition.MatchValue);
                        }
                        catch
                        {
                        }

                        if (deptID != -1)
                            deptPath = GetHierarchicalPath(sessionID, connectionID, "yDepartment", deptID);

                        // Passes when any department listed on the object is that department or
                        // lies beneath it.
                        objFieldValue = GetPropertyString(objToCheck, condition.PropertyName, objFieldValue);

                        if (DepartmentMatchFound(objFieldValue, deptPath, sessionID, connectionID))
                            result = true;
                        else
                            allMatch = false;
                    }
                    else if (condition.PropertyName == "ScopeDepartmentID")
                    {
                        int deptID = -1;
                        string departmentPath = "";

                        try
                        {
                            deptID = Int32.Parse(condition.MatchValue);
                        }
                        catch
                        {
                        }

                        if (deptID != -1)
                            departmentPath = GetHierarchicalPath(sessionID, connectionID, "yDepartment", deptID);

                        objFieldValue = GetPropertyString(objToCheck, condition.PropertyName, objFieldValue);

                        if (DepartmentMatchFound(objFieldValue, departmentPath, sessionID, connectionID))
                            result = true;
                        else
                            allMatch = false;
                    }
                    else
                    {
                        // ValueType is lower-cased with the invariant culture, so "Int" and "INT"
                        // both reach the int case. Any other type name matches no case and leaves
                        // both flags unchanged.
                        switch (condition.ValueType.ToLower(CultureInfo.InvariantCulture))
                        {
                            case "string":
                                // An unreadable property becomes "", so it matches only an empty
                                // MatchValue. Equals here is ordinal and case-sensitive.
                                objFieldValue = GetPropertyString(objToCheck, condition.PropertyName, "");
                                if (objFieldValue.Equals(condition.MatchValue))
                                    result = true;
                                else
                                    allMatch = false;
                                break;
                            case "int":
                                int objIntValue = -1;
                                int target = -1;

                                objIntValue = GetPropertyInt(objToCheck, condition.PropertyName, objIntValue);

                                // A MatchValue that is not an integer throws out of IsMatch. An
                                // unreadable property compares as -1.
                                target = int.Parse(condition.MatchValue);

                                // Any Operator other than Equal is treated as not-equal. For
                                // example, with target 5 and a missing property (-1), Equal fails
                                // and not-equal matches.
                                if (condition.Operator == CompareMethod.Equal)
                                {
                                    if (objIntValue == target)
                                        result = true;
                                    else
                                        allMatch = false;
                                }
                                else
                                {
                                    if (objIntValue != target)
                                        result = true;
                                    else
                                        allMatch = false;
                                }

                                break;
                            case "bool":

                                bool boolRes = false;
                                // bool.Parse ignores case, so "True" and "false" both parse, and
                                // any other text throws. An unreadable property counts as false.
                                if (condition.Operator == CompareMethod.Equal)
                                    boolRes = GetPropertyBool(objToCheck, condition.PropertyName, false) == bool.Parse(condition.MatchValue);
                                else
                                    boolRes = GetPropertyBool(objToCheck, condition.PropertyName, false) != bool.Parse(condition.MatchValue);

                                if (boolRes)
                                    result = true;
                                else
                                    allMatch = false;

                                break;
                        }
                    }
                }
            }//end for each

            // OR definitions need at least one condition to match. All other definitions need
            // every condition that was tested to match.
            if (stateDef.OrOperator)
                return result;
            else
                return allMatch;
        }

        /// <summary>
        /// Splits the comma-separated IDs and returns true at the first one whose department path
        /// is departmentPathToMatch or lies beneath it. For example, "12,15" checks 12 first, then
        /// 15.
        /// </summary>
        private bool DepartmentMatchFound(string DepartmentIDsOnObject, string departmentPathToMatch, string sessionID, string connectionID)
        {
            // An empty path to match (a user without a department) matches no department.
            if (string.IsNullOrEmpty(departmentPathToMatch))
                return false;

            // An empty string splits into one empty entry, which fails to parse and so cannot
            // match.
            string[] departmentIDs = DepartmentIDsOnObject.Split(new char[] { ',' });

            foreach (string str in departmentIDs)
            {
                int id = -1;
                string path = "";

                try
                {
                    id = Int32.Parse(str);
                }
                catch
                {
                }

                // -1 marks an entry that did not parse. A literal "-1" in the list is skipped the
                // same way.
                if (id != -1)
                {
                    // This cache is keyed by connection and department ID, as each connection's
                    // database has its own departments.
                    lock (deptPathCacheSynchRoot)
                    {
                        // GetHierarchicalPath takes hierPathCacheSynchRoot while this lock is
                        // held. No code here takes the two locks in the opposite order.
                        if (!deptPathCache.ContainsKey(Tuple.Create(connectionID, id)))
                        {
                            path = GetHierarchicalPath(sessionID, connectionID, "yDepartment", id);
                            deptPathCache.Add(Tuple.Create(connectionID, id), path);
                        }
                        else
                        {
                            path = deptPathCache[Tuple.Create(connectionID, id)];
                        }
                    }
                }
               
                // Compared with a trailing separator on both sides, so path "\1\23" does not
                // count as under "\1\2".
                if (path != "" && (path + "\\").IndexOf(departmentPathToMatch + "\\") == 0)
                    return true;                
            }

            // Reached when no entry parsed to a department at or below the path to match.
            return false;
        }

        #region Dynamic Get/Set

        /// <summary>
        /// A SecurityGraphNode is read from its Properties dictionary, and the stored value must
        /// already be a boxed int, or the default comes back. Any other object is read through a
        /// compiled getter.
        /// </summary>
        private int GetPropertyInt(object obj, string fieldName, int defaultValue)
        {
            if (obj is SecurityGraphNode)
            {
                SecurityGraphNode sgn = (SecurityGraphNode)obj;
                if (sgn.Properties.ContainsKey(fieldName) && sgn.Properties[fieldName] is int)
                    return (int)sgn.Properties[fieldName];
                return defaultValue;
            }

            try
            {
                GetHandler handler;
                // Getter caches are keyed by the type and the property name; a handler that another
                // thread added first is kept.
                if (!intPropGetterCache.ContainsKey(Tuple.Create(obj.GetType(), fieldName)))
                {
                    var prop = obj.GetType().GetProperty(fieldName);
                    handler = DynamicMethodCompiler.CreateGetHandler(obj.GetType(), prop);
                    intPropGetterCache.TryAdd(Tuple.Create(obj.GetType(), fieldName), handler);
                }
                else
                {
                    handler = intPropGetterCache[Tuple.Create(obj.GetType(), fieldName)];
                }
                // Any exception is caught and the default is returned. That covers building the
                // getter, calling it, or a result that will not cast to int.
                return (int)handler(obj);
            }
            catch
            {
                return defaultValue;
            }
        }

        private bool GetPropertyBool(object obj, string fieldName, bool defaultValue)
        {
            // Same rules as GetPropertyInt: the node's stored value must be a bool, and any
            // failure while reading returns the default.
            if (obj is SecurityGraphNode)
            {
                SecurityGraphNode sgn = (SecurityGraphNode)obj;
                if (sgn.Properties.ContainsKey(fieldName) && sgn.Properties[fieldName] is bool)
                    return (bool)sgn.Properties[fieldName];
                return defaultValue;
            }

            try
            {
                GetHandler handler;
                // Uses a cache separate from the int and string getters, so a handler is reused
                // only by this reader.
                if (!boolPropGetterCache.ContainsKey(Tuple.Create(obj.GetType(), fieldName)))
                {
                    var prop = obj.GetType().GetProperty(fieldName);
                    handler = DynamicMethodCompiler.CreateGetHandler(obj.GetType(), prop);
                    boolPropGetterCache.TryAdd(Tuple.Create(obj.GetType(), fieldName), handler);
                }
                else
                {
                    handler = boolPropGetterCache[Tuple.Create(obj.GetType(), fieldName)];
                }
                return (bool)handler(obj);
            }
            catch
            {
                return defaultValue;
            }
        }

        private string GetPropertyString(object obj, string fieldName, string defaultValue)
        {
            // Same rules again: the node's stored value must be a string, and any exception
            // returns the default.
            if (obj is SecurityGraphNode)
            {
                SecurityGraphNode sgn = (SecurityGraphNode)obj;
                if (sgn.Properties.ContainsKey(fieldName) && sgn.Properties[fieldName] is string)
                    return (string)sgn.Properties[fieldName];
                return defaultValue;
            }

            try
            {
                GetHandler handler;
                // Same check-then-TryAdd pattern as the other getters, using the string cache.
                if (!stringPropGetterCache.ContainsKey(Tuple.Create(obj.GetType(), fieldName)))
                {
                    var prop = obj.GetType().GetProperty(fieldName);
                    handler = DynamicMethodCompiler.CreateGetHandler(obj.GetType(), prop);
                    stringPropGetterCache.TryAdd(Tuple.Create(obj.GetType(), fieldName), handler);
                }
                else
                {
                    handler = stringPropGetterCache[Tuple.Create(obj.GetType(), fieldName)];
                }
                return (string)handler(obj);
            }
            catch
            {
                return defaultValue;
            }
        }
        #endregion

        /// <summary>
        /// The server returns one serialised state definition per string. Each non-null string
        /// becomes one inner list with one ViewCondition per match condition. The outer list
        /// therefore follows the order of the server's array.
        /// </summary>
        public List<List<ViewCondition>> GetViewConditions(string sessionID, SecurableCommandID securableCommandID)
        {
            string[] stateDefs = ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetStateDefForStaticPermission(sessionID, securableCommandID);

            List<List<ViewCondition>> viewConditions = new List<List<ViewCondition>>();

            foreach (string stateDef in stateDefs)
            {
                if (stateDef == null)
                    continue;

                // The definition is parsed locally from its serialised text; nothing here asks the
                // server to evaluate it.
                var stateDefinition = new DynamicStateDefinition(stateDef);
                List<ViewCondition> conditions = BuildViewCondition(stateDefinition);

                viewConditions.Add(conditions);
            }

            return viewConditions;
        }

        /// <summary>
        /// Translates each match condition into the flags a ViewCondition carries. A MatchValue
        /// that is not an integer makes Int32.Parse throw for the property names that read it.
        /// </summary>
        private static List<ViewCondition> BuildViewCondition(DynamicStateDefinition stateDef)
        {
            List<ViewCondition> result = new List<ViewCondition>();

            //populate the viewcondition object with the match conditions serialised inside of the state def for the perm
            foreach (DynamicStateDefinition.MatchCondition condition in stateDef.MatchConditions)
            {
                ViewCondition vc = new ViewCondition();

                switch (condition.PropertyName)
                {
                    case "DocumentTypeID":
                        vc.MatchTypeRule = true;
                        // Document type, incident source type and audit category all go into
                        // MatchTypeConditionID1, while a status goes into MatchTypeConditionID2.
                        vc.MatchTypeConditionID1 = Int32.Parse(condition.MatchValue);
                        break;
                    case "StatusID":
                        vc.MatchTypeRule = true;
                        vc.MatchTypeConditionID2 = Int32.Parse(condition.MatchValue);
                        break;
                    case "IncidentSourceTypeID":
                        vc.MatchTypeRule = true;
                        vc.MatchTypeConditionID1 = Int32.Parse(condition.MatchValue);
                        break;
                    case "AuditCategoryID":
                        vc.MatchTypeRule = true;
                        vc.MatchTypeConditionID1 = Int32.Parse(condition.MatchValue);
                        break;
                    case "DocumentRelatedDepartmentID":
                        // A condition tied to the user's department only sets a flag. Otherwise
                        // the fixed department in MatchValue is recorded.
                        if (condition.MatchDepartmentID)
                            vc.MatchUserDeptRule = true;
                        else
                        {
                            vc.MatchRelatedDepartment = true;
                            vc.RelatedDepartmentID = Int32.Parse(condition.MatchValue);
                        }
                        break;
                    case "RaisedAgainstDepartmentID":
                    case "ScopeDepartmentID":

                        // Same split as DocumentRelatedDepartmentID, shared by the raised-against
                        // and scope department properties.
                        if (condition.MatchDepartmentID)
                            vc.MatchUserDeptRule = true;
                        else
                        {
                            vc.MatchRelatedDepartment = true;
                            vc.RelatedDepartmentID = Int32.Parse(condition.MatchValue);
                        }
                        break;
                }

                // A condition whose property name matches no case still adds a ViewCondition with
                // every field at its default. The inner list therefore has one entry per
                // condition.
                result.Add(vc);
            }

            return result;
        }

        /// <summary>
        /// A value of -1 in any ID field means that field was not set by BuildViewCondition.
        /// </summary>
        [Serializable]
        public class ViewCondition
        {
            public bool MatchTypeRule = false;
            public int MatchTypeConditionID1 = -1;
            public int MatchTypeConditionID2 = -1;
            public bool MatchUserDeptRule = false;
            public bool MatchRelatedDepartment = false;
            public int RelatedDepartmentID = -1;
        }

        public int[] GetDynamicRolesWithPermission(string sessionID, SecurableCommandID cmd)
        {
            // Not cached: the server is asked on every call, and its list is copied into an array.
            List<int> results = ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetDynamicRolesWithPermission(sessionID, cmd);
            return results.ToArray();
        }

        public int[] GetActiveDeputorIDs(string sessionID, SecurableCommandID cmd, int userID)
        {
            // Not cached either. Note that this call passes userID before cmd to the server.
            List<int> activeDeputorIDs = ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetActiveDeputorIDs(sessionID, userID, cmd);

            return activeDeputorIDs.ToArray();
        }

        public int[] GetDepartmentsToEvaluate(string sessionID, int deptID)
        {
            // The requested department comes first, followed by the child IDs the server returns.
            // For example, 4 with children [7, 9] gives [4, 7, 9].
            List<int> departmentIDs = new List<int>() { deptID };

            int[] childDeptIDs = ApplicationServerClientProxy.DefaultInstance().GetSecurityServer().GetChildDepartmentIDs(sessionID, deptID);

            departmentIDs.AddRange(childDeptIDs);

            return departmentIDs.ToArray();
        }

        public SecurableCommandID[] AddChildPermissions(SecurableCommandID[] extendedSecurityList, SecurableCommandID[] childObjectExtendedSecurityList)
        {
            // Set union: the first list's commands keep their order, and the second list's new
            // commands follow.
            return extendedSecurityList.Union(childObjectExtendedSecurityList).Distinct().ToArray();
        }

        public SecurableCommandID[] GetInstanceSpecificPermissions(string sessionID, SecurableObjectType objectType, int userID, int instanceID, string connectionID)
        {
            CountableKeyType sessionType;

            // Shares keyTypeCache with the object-based overload, so the session type is fetched
            // once per session.
            lock (keyTypeCacheSyncRoot)
            {
                if (!keyTypeCache.ContainsKey(sessionID))
                {
                    sessionType = ApplicationServerClientProxy.DefaultInstance().GetSessionInfo(sessionID).SessionType;
                    keyTypeCache.Add(sessionID, sessionType);
                }
                else
                {
                    sessionType = keyTypeCache[sessionID];
                }
            }

            // The connection string from this lookup is what the node factory uses to load each
            // node.
            ServicedConnectionInfo connection = ApplicationServerClientProxy.DefaultInstance().GetConnection(connectionID);

            //create an in-memory populated graph of the object's parents 
            SecurityGraphNode objToExamine = SecurityGraphNodeFactory.GetNode(objectType
                                                                                                  , instanceID
                                                                                                  , connection.ConnectionString);


            // The node is evaluated with deputies but without licence filtering. Filtering happens
            // once at the end of this method.
            SecurableCommandID[] instancePerms = GetInstanceSpecificPermissions(sessionID
                                                                                            , objToExamine
                                                                                            , objectType
                                                                                            , userID
                                                                                            , instanceID
                                                                                            , true);

            //now add the ones from the children
            instancePerms = GetPermissionsFromChildren(sessionID, connection.ConnectionString, objToExamine, userID, instancePerms);

            // The node's children were merged just above. The loop then climbs one parent at a
            // time until a node reports IsRoot. At each ancestor it adds the user's permissions on
            // that ancestor, plus the permissions found under the ancestor's children.
            while (!objToExamine.IsRoot)
            {
                SecurableObjectType type = objToExamine.ParentSecurableObjectType;
                int parentInstanceID = objToExamine.ParentID;
                // objToExamine is replaced by its parent, so the next IsRoot test and ParentID
                // read refer to the new node.
                objToExamine = SecurityGraphNodeFactory.GetNode(type
                                                                                  , parentInstanceID
                                                                                  , connection.ConnectionString);

                SecurableCommandID[] perms = GetInstanceSpecificPermissions(sessionID
                                                                            , objToExamine
                                                                            , type //reusing it highlights the fact that this variable has completed its job of defining the security holder.
                                                                            , userID
                                                                            , instanceID //the instance specific perms we are interested in does NOT change
                                                                            , true);

                // Union drops repeats, so commands already held from lower levels are not
                // duplicated.
                instancePerms = instancePerms.Union(perms).Distinct().ToArray();

                //now add the ones from the children
                SecurableCommandID[] childPerms = GetPermissionsFromChildren(sessionID, connection.ConnectionString, objToExamine, userID, new SecurableCommandID[0]);
                // Child permissions gathered at an ancestor are kept only when
                // GetSecurableObjectType maps the command to that ancestor's own type. The
                // original node's children had no such filter.
                List<SecurableCommandID> validChildPerms = new List<SecurableCommandID>();

                foreach (SecurableCommandID cmd in childPerms)
                {
                    //only include child perms that we require
                    if (GetSecurableObjectType(cmd) == objToExamine.SecurableObjectType)
                        validChildPerms.Add(cmd);
                }
                
                instancePerms = instancePerms.Union(validChildPerms.ToArray()).Distinct().ToArray();
            }

            // The merged set is filtered with the session's licence type just before it is
            // returned.
            return LicenceRestrictions.FilterSecurableCommands(instancePerms, sessionType);
        }

        /// <summary>
        /// Maps each listed command to the kind of object it acts on. Commands that are not listed
        /// return Unknown. The connection-based GetInstanceSpecificPermissions uses this to choose
        /// which child permissions apply at an ancestor.
        /// </summary>
        public static SecurableObjectType GetSecurableObjectType(SecurableCommandID cmdID)
        {
            switch (cmdID)
            {
                case SecurableCommandID.CanAmendDocumentMetadata:
                case SecurableCommandID.CanCancelDocument:
                case SecurableCommandID.CanVerifyObsoleteDocument:
                case SecurableCommandID.CanVerifyTechnicalDocument:
                case SecurableCommandID.CanVerifyNonDocument:
                case SecurableCommandID.CanClassifyDocument:
                case SecurableCommandID.CanConfigureProfile:
                    return SecurableObjectType.Document;
                case SecurableCommandID.CanSaveDocumentControlFields:
                case SecurableCommandID.CanAmendDocumentControlFields:
                case SecurableCommandID.CanOpenDocumentLibrary:
                case SecurableCommandID.CanViewDocumentLibrary:
                case SecurableCommandID.CanViewQualityRecords:
                case SecurableCommandID.CanIncludeObsoletes:
                case SecurableCommandID.CanCreateDocumentType:
                case SecurableCommandID.CanManageDocumentType:
                case SecurableCommandID.CanDeleteDocumentType:
                case SecurableCommandID.CanCreateDocumentState:
                case SecurableCommandID.CanManageDocumentState:
                case SecurableCommandID.CanDeleteDocumentState:
                case SecurableCommandID.CanAddStatesToDocumentType:
                case SecurableCommandID.CanDeleteStatesFromDocumentType:
                case SecurableCommandID.CanCreateWorkflowDefinition:
                case SecurableCommandID.CanManageWorkflowDefinitions:
                case SecurableCommandID.CanDeleteWorkflowDefinition:
                    return SecurableObjectType.DocumentLibrary;
                case SecurableCommandID.CanCreateDocumentCategory:
                case SecurableCommandID.CanManageDocumentCategory:
                    return SecurableObjectType.DocumentCategory;
                case SecurableCommandID.CanSetDocumentCurrentRevisionState:
                case SecurableCommandID.CanCheckInForEditing:
                case SecurableCommandID.CanCloneRevision:
                case SecurableCommandID.CanReleaseLock:
                    return SecurableObjectType.DocumentRevision;
                case SecurableCommandID.CanOpenDocumentWorkflowConfigurationEditor: 
                case SecurableCommandID.CanOpenDocumentTypeInformationEditor:
                case SecurableCommandID.CanOpenDocumentStatusInformationEditor:
                case SecurableCommandID.CanOpenDocumentActionsConfigurationEditor:
                case SecurableCommandID.CanOpenDocumentStatusConfigurationEditor:
                case SecurableCommandID.CanOpenDocumentStatusExportEditor:
                case SecurableCommandID.CanOpenDocumentActionsExportEditor:
                    return SecurableObjectType.DocumentConfig;
                case SecurableCommandID.CanCreateIncident:
                case SecurableCommandID.CanOpenIncident:
                case SecurableCommandID.CanSaveIncident:
                case SecurableCommandID.CanDeleteIncident:
                case SecurableCommandID.CanCloseIncident:
                case SecurableCommandID.CanReopenIncident:
                case SecurableCommandID.CanAssignIncident:
                case SecurableCommandID.CanPrintIncident:
                case SecurableCommandID.CanEscalateIncident:
                case SecurableCommandID.CanCancelIncident:
                case SecurableCommandID.CanViewIncidentHistory:
                case SecurableCommandID.CanAmendIncidentDetails:
                case SecurableCommandID.CanAddIncidentAttachment:
                case SecurableCommandID.CanRemoveIncidentAttachment:
                case SecurableCommandID.CanLinkIncident:
                case SecurableCommandID.CanUnlinkIncident:
                case SecurableCommandID.CanSetIncidentStatus:
                case SecurableCommandID.CanSetIncidentPriority:
                case SecurableCommandID.CanSetIncidentDepartment:
                case SecurableCommandID.CanSetIncidentOwner:
                case SecurableCommandID.CanAddIncidentNote:
                case SecurableCommandID.CanExportIncident:
                case SecurableCommandID.CanEmailIncident:
                case SecurableCommandID.CanApproveIncident:
                case SecurableCommandID.CanRejectIncident:
                case SecurableCommandID.CanVerifyIncident:
                case SecurableCommandID.CanArchiveIncident:
                case SecurableCommandID.CanRaiseIncidentAgainstDepartment:
                case SecurableCommandID.CanViewIncidentCosts:
                case SecurableCommandID.CanAmendIncidentCosts:
                case SecurableCommandID.CanReviewIncident:
                    return SecurableObjectType.Incident;
                case SecurableCommandID.CanCreateIncidentCategory:
                case SecurableCommandID.CanManageIncidentCategory:
                case SecurableCommandID.CanDeleteIncidentCategory:
                case SecurableCommandID.CanOpenIncidentCategoryConfiguration:
                    return SecurableObjectType.IncidentCategory;
                case SecurableCommandID.CanCreateIncidentType:
                case SecurableCommandID.CanManageIncidentType:
                case SecurableCommandID.CanDeleteIncidentType:
                    return SecurableObjectType.IncidentType;
                case SecurableCommandID.CanCreateIncidentAction:
                case SecurableCommandID.CanCompleteIncidentAction:
                    return SecurableObjectType.IncidentAction;
                case SecurableCommandID.CanCreateIncidentTask:
                case SecurableCommandID.CanCompleteIncidentTask:
                    return SecurableObjectType.IncidentTask;
                case SecurableCommandID.CanCreateAudit:
                case SecurableCommandID.CanOpenAudit:
                case SecurableCommandID.CanSaveAudit:
                case SecurableCommandID.CanDeleteAudit:
                case SecurableCommandID.CanCloseAudit:
                case SecurableCommandID.CanReopenAudit:
                case SecurableCommandID.CanAssignAuditor:
                case SecurableCommandID.CanPrintAudit:
                case SecurableCommandID.CanCancelAudit:
                    return SecurableObjectType.Audit;
                case SecurableCommandID.CanRaiseAuditFinding:
                case SecurableCommandID.CanCloseAuditFinding:
                    return SecurableObjectType.AuditFinding;
                case SecurableCommandID.CanCreateAuditSchedule:
                case SecurableCommandID.CanOpenAuditSchedule:
                case SecurableCommandID.CanSaveAuditSchedule:
                case SecurableCommandID.CanDeleteAuditSchedule:
                case SecurableCommandID.CanApproveAuditSchedule:
                case SecurableCommandID.CanPublishAuditSchedule:
                case SecurableCommandID.CanCancelAuditSchedule:
                case SecurableCommandID.CanPrintAuditSchedule:
                case SecurableCommandID.CanCopyAuditSchedule:
                case SecurableCommandID.CanArchiveAuditSchedule:
                    return SecurableObjectType.AuditSchedule;
                case SecurableCommandID.CanAddAuditScheduleItem:
                case SecurableCommandID.CanRemoveAuditScheduleItem:
                    return SecurableObjectType.AuditScheduleItem;
                case SecurableCommandID.CanCreateAuditProgramme:
                case SecurableCommandID.CanOpenAuditProgramme:
                case SecurableCommandID.CanSaveAuditProgramme:
                case SecurableCommandID.CanDeleteAuditProgramme:
                case SecurableCommandID.CanApproveAuditProgramme:
                case SecurableCommandID.CanPublishAuditProgramme:
                case SecurableCommandID.CanCancelAuditProgramme:
                case SecurableCommandID.CanPrintAuditProgramme:
                case SecurableCommandID.CanCopyAuditProgramme:
                case SecurableCommandID.CanArchiveAuditProgramme:
                case SecurableCommandID.CanCloseAuditProgramme:
                case SecurableCommandID.CanReopenAuditProgramme:
                    return SecurableObjectType.AuditProgramme;
                case SecurableCommandID.CanCreateAuditChecklist:
                case SecurableCommandID.CanManageAuditChecklist:
                case SecurableCommandID.CanDeleteAuditChecklist:
                    return SecurableObjectType.AuditChecklist;
                case SecurableCommandID.CanAddAuditQuestion:
                case SecurableCommandID.CanRemoveAuditQuestion:
                    return SecurableObjectType.AuditQuestion;
                case SecurableCommandID.CanRecordAuditResponse:
                case SecurableCommandID.CanAmendAuditResponse:
                    return SecurableObjectType.AuditResponse;
                case SecurableCommandID.CanIssueAuditReport:
                    return SecurableObjectType.AuditReport;
                case SecurableCommandID.CanAddAuditProgrammeItem:
                case SecurableCommandID.CanRemoveAuditProgrammeItem:
                    return SecurableObjectType.AuditProgrammeItem;
                case SecurableCommandID.CanCreateRisk:
                case SecurableCommandID.CanOpenRisk:
                case SecurableCommandID.CanSaveRisk:
                case SecurableCommandID.CanDeleteRisk:
                case SecurableCommandID.CanCloseRisk:
                case SecurableCommandID.CanReopenRisk:
                case SecurableCommandID.CanAssignRisk:
                case SecurableCommandID.CanPrintRisk:
                case SecurableCommandID.CanApproveRisk:
                case SecurableCommandID.CanArchiveRisk:
                case SecurableCommandID.CanSetRiskOwner:
                case SecurableCommandID.CanSetRiskDepartment:
                    return SecurableObjectType.Risk;
                case SecurableCommandID.CanCreateRiskAssessment:
                case SecurableCommandID.CanSaveRiskAssessment:
                case SecurableCommandID.CanApproveRiskAssessment:
                    return SecurableObjectType.RiskAssessment;
                case SecurableCommandID.CanCreateRiskAction:
                case SecurableCommandID.CanCompleteRiskAction:
                    return SecurableObjectType.RiskAction;
                case SecurableCommandID.CanCreateRiskCategory:
                case SecurableCommandID.CanManageRiskCategory:
                case SecurableCommandID.CanDeleteRiskCategory:
                    return SecurableObjectType.RiskCategory;
                case SecurableCommandID.CanScheduleRiskReview:
                case SecurableCommandID.CanCompleteRiskReview:
                    return SecurableObjectType.RiskReview;
                case SecurableCommandID.CanCreateAsset:
                case SecurableCommandID.CanOpenAsset:
                case SecurableCommandID.CanSaveAsset:
                case SecurableCommandID.CanDeleteAsset:
                case SecurableCommandID.CanRetireAsset:
                case SecurableCommandID.CanTransferAsset:
                case SecurableCommandID.CanPrintAsset:
                case SecurableCommandID.CanAssignAsset:
                case SecurableCommandID.CanSetAssetLocation:
                case SecurableCommandID.CanSetAssetDepartment:
                    return SecurableObjectType.Asset;
                case SecurableCommandID.CanRecordAssetMaintenance:
                    return SecurableObjectType.AssetMaintenance;
                case SecurableCommandID.CanRecordAssetCalibration:
                case SecurableCommandID.CanApproveAssetCalibration:
                    return SecurableObjectType.AssetCalibration;
                case SecurableCommandID.CanCreateAssetType:
                case SecurableCommandID.CanManageAssetType:
                    return SecurableObjectType.AssetType;
                case SecurableCommandID.CanCreateSupplier:
                case SecurableCommandID.CanOpenSupplier:
                case SecurableCommandID.CanSaveSupplier:
                case SecurableCommandID.CanDeleteSupplier:
                case SecurableCommandID.CanApproveSupplier:
                case SecurableCommandID.CanSuspendSupplier:
                case SecurableCommandID.CanReinstateSupplier:
                case SecurableCommandID.CanPrintSupplier:
                case SecurableCommandID.CanArchiveSupplier:
                case SecurableCommandID.CanSetSupplierStatus:
                case SecurableCommandID.CanSetSupplierRating:
                case SecurableCommandID.CanSetSupplierOwner:
                case SecurableCommandID.CanExportSupplier:
                case SecurableCommandID.CanMergeSuppliers:
                    return SecurableObjectType.Supplier;
                case SecurableCommandID.CanCreateSupplierOrder:
                case SecurableCommandID.CanOpenSupplierOrder:
                case SecurableCommandID.CanSaveSupplierOrder:
                case SecurableCommandID.CanDeleteSupplierOrder:
                case SecurableCommandID.CanApproveSupplierOrder:
                case SecurableCommandID.CanRejectSupplierOrder:
                case SecurableCommandID.CanCancelSupplierOrder:
                case SecurableCommandID.CanCloseSupplierOrder:
                case SecurableCommandID.CanReopenSupplierOrder:
                case SecurableCommandID.CanPrintSupplierOrder:
                case SecurableCommandID.CanEmailSupplierOrder:
                case SecurableCommandID.CanExportSupplierOrder:
                case SecurableCommandID.CanAmendSupplierOrder:
                case SecurableCommandID.CanReceiveSupplierOrder:
                case SecurableCommandID.CanInvoiceSupplierOrder:
                case SecurableCommandID.CanSetSupplierOrderStatus:
                case SecurableCommandID.CanArchiveSupplierOrder:
                    return SecurableObjectType.SupplierOrder;
                case SecurableCommandID.CanCreateSupplierProduct:
                case SecurableCommandID.CanOpenSupplierProduct:
                case SecurableCommandID.CanSaveSupplierProduct:
                case SecurableCommandID.CanDeleteSupplierProduct:
                case SecurableCommandID.CanApproveSupplierProduct:
                case SecurableCommandID.CanRejectSupplierProduct:
                case SecurableCommandID.CanSuspendSupplierProduct:
                case SecurableCommandID.CanReinstateSupplierProduct:
                case SecurableCommandID.CanPrintSupplierProduct:
                case SecurableCommandID.CanExportSupplierProduct:
                case SecurableCommandID.CanArchiveSupplierProduct:
                case SecurableCommandID.CanSetSupplierProductStatus:
                case SecurableCommandID.CanSetSupplierProductPrice:
                    return SecurableObjectType.SupplierProduct;
                case SecurableCommandID.CanCreateSupplierReview:
                case SecurableCommandID.CanSaveSupplierReview:
                case SecurableCommandID.CanApproveSupplierReview:
                case SecurableCommandID.CanDeleteSupplierReview:
                    return SecurableObjectType.SupplierReview;
                case SecurableCommandID.CanCreateSupplierAssessment:
                case SecurableCommandID.CanApproveSupplierAssessment:
                    return SecurableObjectType.SupplierAssessment;
                case SecurableCommandID.CanAddSupplierCertificate:
                case SecurableCommandID.CanRemoveSupplierCertificate:
                    return SecurableObjectType.SupplierCertificate;
                default:
                    return SecurableObjectType.Unknown;
            }
        }

        /// <summary>
        /// Walks the child graph depth first. It merges each child's permissions into the array
        /// passed in and returns the grown array. Recursion stops at nodes with no child collection
        /// types or no child nodes.
        /// </summary>
        private SecurableCommandID[] GetPermissionsFromChildren(string sessionID, string sqlConnectionString, SecurityGraphNode objToExamine, int userID, SecurableCommandID[] instancePerms)
        {
            if (objToExamine.ChildCollectionTypes != null)
            {
                foreach (SecurableObjectType type in objToExamine.ChildCollectionTypes)
                {
                    // Children are loaded through the connection string for each child collection
                    // type the node declares.
                    SecurityGraphNode[] childNodes = SecurityGraphNodeFactory.GetChildNodes(type
                                                                                                            , objToExamine
                                                                                                            , sqlConnectionString).ToArray();

                    foreach (SecurityGraphNode child in childNodes)
                    {
                        // Each child goes through the public object-based overload. So every child
                        // is evaluated with deputies and licence filtering, using its own ID as
                        // the instance.
                        SecurableCommandID[] childInstancePerms = GetInstanceSpecificPermissions(sessionID
                                                                        , child
                                                                        , type
                                                                        , userID
                                                                        , child.ID);

                        instancePerms = instancePerms.Union(childInstancePerms).Distinct().ToArray();

                        // The accumulated array is passed down, so the grandchildren's permissions
                        // are merged into the same result.
                        instancePerms = GetPermissionsFromChildren(sessionID, sqlConnectionString, child, userID, instancePerms);
                    }
                }
            }

            // If the node has no child collection types, the array passed in is returned
            // unchanged.
            return instancePerms;
        }

    }
}
