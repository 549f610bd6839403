/*
 * Builds one node of the security graph for a securable object type. The constructor copies the
 * root flag, child collection types, parent type and the key and parent-ID column names from that
 * type's descriptor. Populate then fills the node from a database row, parses the ID, calls the
 * virtual ResolveProperties hook and finally parses ParentID.
 */
using OblaVo.Bacchus.Security.Common;
using System.Collections.Generic;
using System;

namespace BacchusServiceClient
{
    public class SecurityGraphNode
    {
        public SecurableObjectType SecurableObjectType
        {
            get;
            private set;
        }

        /// <summary>
        /// Column names that Populate reads from the row; a null or empty name skips that value.
        /// </summary>
        private readonly string _ParentIDField;
        private readonly string _PKField;

        public SecurityGraphNode(SecurableObjectType type)
        {
            SecurityGraphNodeDescriptor mapping = SecurityGraphNodeDescriptor.GetMappingForType(type);

            IsRoot = mapping.IsRootType;
            ChildCollectionTypes = mapping.ChildCollectionTypes;
            ParentSecurableObjectType = mapping.ParentSecurableType;
            _ParentIDField = mapping.ParentIDField;
            _PKField = mapping.PKField;

            this.SecurableObjectType = type;
        }

        public Dictionary<string, object> Properties { get; protected set; }
        public bool IsRoot { get; private set; }
        public List<SecurableObjectType> ChildCollectionTypes { get; private set; }
        public int ID { get; protected set; }
        public SecurableObjectType ParentSecurableObjectType { get; protected set; }
        public int ParentID { get; protected set; }

        /// <summary>
        /// When a column name is set, the row must hold that key with a non-null value, or the
        /// lookup or ToString throws. A value that is not an int leaves ID or ParentID unchanged,
        /// which is 0 on a new node: a key value of "42" gives ID 42, and "x" leaves 0.
        /// </summary>
        public void Populate(Dictionary<string, object> row)
        {            
            // The row is copied so that additions made by ResolveProperties do not change the
            // caller's dictionary.
            var dict = new Dictionary<string, object>();

            foreach (var kvp in row)
            {
                dict.Add(kvp.Key, kvp.Value);
            }

            this.Properties = dict;

            int tempID;

            if (!string.IsNullOrEmpty(_PKField))
            {
                if (int.TryParse(dict[_PKField].ToString(), out tempID))
                {
                    this.ID = tempID;
                }
            }

            // This runs after Properties and ID are set but before ParentID, so overrides can read
            // ID but not ParentID.
            ResolveProperties(this.ID);

            if (string.IsNullOrEmpty(_ParentIDField))
                return;

            int parentID;

            if (int.TryParse(dict[_ParentIDField].ToString(), out parentID))
            {
                this.ParentID = parentID;
            }
        }

        /// <summary>
        /// This method needs to be overridden if the instance needs to populate data that is not available on the object retrieved from the database.
        /// </summary>
        public virtual void ResolveProperties(int objectId)
        {
        }
    }

    /// <summary>
    /// ConnectionString must be set before Populate, because Populate calls ResolveProperties.
    /// </summary>
    class DocumentSecurityGraphNode : SecurityGraphNode
    {
        public DocumentSecurityGraphNode()
            : base(SecurableObjectType.Document)
        {
        }

        public string ConnectionString
        {
            get;
            set;
        }

        /// <summary>
        /// The node ID is treated as a revision ID, and the document ID it maps to keys the type
        /// and department lookups. Add throws if the row already had either key.
        /// </summary>
        public override void ResolveProperties(int objectId)
        {
            if (string.IsNullOrEmpty(this.ConnectionString))
                throw new Exception("ConnectionString was null. make sure it's set.");

            int documentId = SecurityGraphProvider.GetDocumentIdForRevisionID(objectId, this.ConnectionString);
            int documentType = SecurityGraphProvider.GetDocumentType(documentId, this.ConnectionString);
            string relatedDeptIDs = SecurityGraphProvider.GetRelatedDepartmentIDs(documentId, this.ConnectionString);

            this.Properties.Add("DocumentTypeID", documentType);
            this.Properties.Add("DocumentRelatedDepartmentID", relatedDeptIDs);
        }
    }
}
