/*
 * Runs the SQL Server queries behind the security graph, opening a new SqlConnection on every call
 * from the connection string it is given. GetRow and GetChildRows build their SELECT text from a
 * descriptor's column list, table and key or parent column, send the ID as a parameter, and return
 * each row as a dictionary from column name to value, which the factory uses to populate nodes.
 * GetDocumentIdForRevisionID translates a revision ID to its document ID and caches successful
 * lookups per connection string in a static two-level dictionary. The other helpers return -1, an
 * empty string or an empty collection when nothing is found.
 */
namespace BacchusServiceClient
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Text;

    ///<summary>
    /// Data access methods used to build the security graph.
    ///</summary>
    internal class SecurityGraphProvider
    {
        // <connectionstring, <revisionid, docid>>
        private static readonly ConcurrentDictionary<string, ConcurrentDictionary<int, int>> RevDocIdCache =
            new ConcurrentDictionary<string, ConcurrentDictionary<int, int>>();


        /// <summary>
        /// The relationship between document and revision cannot be resolved by the normal
        /// graph method when using the check permissions method.
        /// </summary>
        /// <param name="revisionID"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static int GetDocumentIdForRevisionID(int revisionID, string connectionString)
        {
            // A cache hit needs both levels: the inner map for this connection string, then the
            // revision within that map.
            ConcurrentDictionary<int, int> revDocIds = null;
            int cachedDocId;
            if (RevDocIdCache.TryGetValue(connectionString, out revDocIds) &&
                revDocIds.TryGetValue(revisionID, out cachedDocId))
            {
                return cachedDocId;
            }

            // Stays -1 when there is no matching row or DocumentID is null. ExecuteScalar then
            // returns null or DBNull, and DBNull's ToString is empty.
            int documentId = -1;

            string query = "SELECT DocumentID FROM Revision WHERE ID = @ID";

            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                cmd.Parameters.AddWithValue("@ID", revisionID);
                conn.Open();

                object result = cmd.ExecuteScalar();

                if (result != null && !string.IsNullOrEmpty(result.ToString()))
                {
                    int.TryParse(result.ToString(), out documentId);
                }

                conn.Close();
            }

            // A -1 result is returned without caching, so a revision with no document is looked up
            // in the database on every call.
            if (documentId == -1)
            {
                return documentId;
            }

            // Cache the document ID for this revision so that
            // we don't need to hit db next time.
            ConcurrentDictionary<int, int> initialRevDocMappings = new ConcurrentDictionary<int, int>();
            // This new inner map is used only when the connection string has none yet. Otherwise
            // the update delegate below adds the pair to the existing map, and this one is
            // discarded.
            initialRevDocMappings.TryAdd(revisionID, documentId);
            RevDocIdCache.AddOrUpdate(
                connectionString,
                initialRevDocMappings,
                (connStr, existingRevDocIds) =>
                    {
                        // Overwrites any entry already held for this revision with the value just
                        // read. The same inner map is returned, so pairs already cached for this
                        // connection are kept.
                        existingRevDocIds.AddOrUpdate(revisionID, documentId, (revId, docId) => documentId);
                        return existingRevDocIds;
                    });

            return documentId;
        }

        /// <summary>
        /// Document type stored in the document, rather than
        /// the tree type, so we need to query the DB
        /// to retrieve it.
        /// </summary>
        /// <param name="docID"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        public static int GetDocumentType(int docID, string connectionString)
        {
            var query = "SELECT DocumentTypeID FROM Document WHERE ID = @ID";

            // Returned unchanged when Document has no row for docID or its DocumentTypeID is null.
            int documentTypeId = -1;

            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                cmd.Parameters.AddWithValue("@ID", docID);
                conn.Open();

                var result = cmd.ExecuteScalar();

                if (result != null && !string.IsNullOrEmpty(result.ToString()))
                {
                    int.TryParse(result.ToString(), out documentTypeId);
                }

                conn.Close();
            }

            return documentTypeId;
        }

        /// <summary>
        /// Legacy security model needs to have the distribution list raelted
        /// to the document to effectively perform checks.
        /// </summary>
        /// <param name="docID"></param>
        /// <param name="connectionString"></param>
        /// <returns>
        /// Returns a comma seperated list of departmentIDs
        /// </returns>
        public static string GetRelatedDepartmentIDs(int docID, string connectionString)
        {
            var query = "SELECT DepartmentID FROM xDocumentDepartment WHERE DocumentID = @DocumentID";

            List<string> idsRetrieved = new List<string>();
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                var cmd = new SqlCommand(query, conn);
                cmd.Parameters.AddWithValue("@DocumentID", docID);
                conn.Open();

                var reader = cmd.ExecuteReader();

                while (reader.Read())
                {
                    // Reads the only selected column by position and keeps it as text for the
                    // join.
                    idsRetrieved.Add((reader[0]).ToString());
                }

                conn.Close();
            }

            // Departments 3, 7 and 9 give "3,7,9". No rows give an empty string.
            return string.Join(",", idsRetrieved.ToArray());
        }

        public static Dictionary<string, object> GetRow(SecurityGraphNodeDescriptor mapping, int instanceID, string connectionString)
        {
            // For the CopyHolder descriptor this builds "SELECT ID, PersonID, RevisionID FROM
            // CopyHolder WHERE ID = @ID". Table and column names are inserted as literal text from
            // the descriptor, and only the ID is sent as a parameter.
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");

            for (var i = 0; i < mapping.SelectFields.Length; i++)
            {
                sb.Append(mapping.SelectFields[i]);

                // Adds a comma after every field except the last, so a list with one field gets no
                // trailing comma.
                if (i < (mapping.SelectFields.Length - 1))
                {
                    sb.Append(", ");
                }
            }

            sb.Append(" FROM ");
            sb.Append(mapping.TableName);
            sb.Append(" WHERE ");
            sb.Append(mapping.PKField);
            sb.Append(" = @ID");

            Dictionary<string, object> rv = new Dictionary<string, object>();
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                var cmd = new SqlCommand(sb.ToString(), conn);
                cmd.Parameters.AddWithValue("@ID", instanceID);
                conn.Open();

                SqlDataReader reader = cmd.ExecuteReader();

                // Only the first matching row is read. With no match the dictionary comes back
                // empty rather than null, and a column holding null is stored as DBNull.Value.
                if (reader.Read())
                {
                    foreach (var field in mapping.SelectFields)
                    {
                        // Reads by column name, so every SelectFields entry must match a column of
                        // the result.
                        rv.Add(field, reader[field]);
                    }
                }

                conn.Close();
            }

            return rv;
        }

        public static List<Dictionary<string, object>> GetChildRows(SecurityGraphNodeDescriptor mapping, int parentID, string connectionString)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ");

            for (var i = 0; i < mapping.SelectFields.Length; i++)
            {
                sb.Append(mapping.SelectFields[i]);

                if (i < (mapping.SelectFields.Length - 1))
                {
                    sb.Append(", ");
                }
            }

            sb.Append(" FROM ");
            sb.Append(mapping.TableName);
            sb.Append(" WHERE ");
            // The descriptor must have a ParentIDField. For a root descriptor this appends
            // nothing, leaving the WHERE clause with no column before the equals sign.
            sb.Append(mapping.ParentIDField);
            sb.Append(" = @ParentID");

            List<Dictionary<string, object>> rv = new List<Dictionary<string, object>>();
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                var cmd = new SqlCommand(sb.ToString(), conn);
                // This is the value GetChildNodes passes after ResolveParentID, so for Comment and
                // Review it is already a document ID.
                cmd.Parameters.AddWithValue("@ParentID", parentID);
                conn.Open();

                SqlDataReader reader = cmd.ExecuteReader();

                // Builds one dictionary per matching row, in reader order. No matches give an
                // empty list.
                while (reader.Read())
                {
                    var row = new Dictionary<string, object>();

                    // add the database table values if appilcable
                    foreach (var field in mapping.SelectFields)
                    {
                        row.Add(field, reader[field]);
                    }

                    rv.Add(row);
                }

                conn.Close();
            }

            return rv;
        }

    }

}
