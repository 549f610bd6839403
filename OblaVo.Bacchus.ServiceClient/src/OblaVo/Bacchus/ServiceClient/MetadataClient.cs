/*
 * A single process-wide client that forwards metadata requests to the metadata server supplied by
 * the default application server proxy. These requests cover columns referencing an object,
 * reference checks and counts, SQL building and confidential fields. The instance is created
 * lazily with double-checked locking. Each call asks the proxy for the server again, so the client
 * keeps no server state of its own. Disposing it clears the shared instance, and the next
 * GetInstance call builds a new one.
 */
#region Namespace Directives

using System;
using System.Collections;
using System.Collections.Generic;
using OblaVo.Bacchus.BusinessObjects.Security;
using OblaVo.Filters.Conditions;
using OblaVo.QueryBuilder;

#endregion

namespace OblaVo.Bacchus.ServiceClient
{
	public class MetadataClient : IDisposable
	{
		/// <summary>
		/// Volatile so the unlocked first check in GetInstance does not see a reference to a partly
		/// built object.
		/// </summary>
		private static volatile MetadataClient instance;
        private static object padlock = new object();

		public static MetadataClient GetInstance()
		{
			if (instance == null)
			{
                lock (padlock)
                {
                    // Checked again under the lock because two threads can both pass the outer
                    // check before either one creates the instance.
                    if (instance == null)
                    {
                        instance = new MetadataClient();
                    }
                }
			}

			return instance;
		}

		private MetadataClient()
		{
		}

		private bool mDisposed = false;

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!this.mDisposed)
			{
				if (disposing)
				{
					if (instance != null)
					{
						instance = null;
					}
				}
			}

			this.mDisposed = true;
		}

		~MetadataClient()
		{
			// The finalizer passes false, so the shared static field is left alone during
			// finalization.
			Dispose(false);
		}

		private IMetadataServer MetadataServer
		{
			get
			{
				return ApplicationServerClientProxy.DefaultInstance().GetMetadataServer();
			}
		}

		public ArrayList GetColumnsReferencingObject(string connectionID, string objectName)
		{
			return MetadataServer.GetColumnsReferencingObject(connectionID, objectName);
		}

		public bool IsItemReferenced(string connectionID, string objectName, params int[] ids)
		{
			return MetadataServer.IsItemReferenced(connectionID, objectName, ids);
		}

		public Dictionary<string, int> GetReferencesToObject(string connectionID, string objectName, params int[] ids)
		{
			return MetadataServer.GetReferencesToObject(connectionID, objectName, ids);
		}

		public string BuildSql(string connectionID, int userID, int deptID, string context, Condition condition, params Field[] fields)
		{
			return MetadataServer.BuildSql(connectionID, userID, deptID, context, condition, fields);
		}

		public string BuildSql(string connectionID, int userID, int deptID, string context, Condition condition, FieldCollection fields)
		{
			return MetadataServer.BuildSql(connectionID, userID, deptID, context, condition, fields);
		}

		/// <summary>
		/// The BuildSql overloads differ only in how fields are chosen: Field objects, a
		/// FieldCollection, string paths here, or none at all.
		/// </summary>
		public string BuildSql(string connectionID, int userID, int deptID, string context, Condition condition, params string[] paths)
		{
			return MetadataServer.BuildSql(connectionID, userID, deptID, context, condition, paths);
		}

		public string BuildSql(string connectionID, int userID, int deptID, string context, Condition condition)
		{
			return MetadataServer.BuildSql(connectionID, userID, deptID, context, condition);
		}

		public string[] GetConfidentialFields(string connectionID)
		{
			return MetadataServer.GetConfidentialFields(connectionID);
		}
	}
}
