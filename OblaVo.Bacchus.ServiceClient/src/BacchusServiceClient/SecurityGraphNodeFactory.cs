namespace BacchusServiceClient
{
    using System.Collections.Generic;
   using OblaVo.Bacchus.Security.Common;

    /// <summary>
    /// Uses mapping descriptors to populate <see cref="SecurityGraphNode"/>
    /// instances.
    /// </summary>
    internal class SecurityGraphNodeFactory
    {
        /// <summary>
        /// The relativity of the <see cref="SecurableObjectType.Document"/>
        /// and <see cref="SecurableObjectType.Review"/> types is the <see cref="SecurableObjectType.DocumentIntermediateRevision"/>
        /// type in the bacchus model.  We, therefore, need to translate the bacchus model
        /// parent assignment to match the old security model database tables.
        /// </summary>
        /// <param name="parentID">
        /// The initial parent ID to resolve for the child descriptor.
        /// </param>
        /// <param name="childDescriptor">
        /// The <see cref="SecurityGraphNodeDescriptor"/> for the node we need hierarchy info for.
        /// </param>
        /// <param name="connectionString">The connection to the Bacchus database.</param>
        /// <returns>The resolved ParentID.</returns>
        private static int ResolveParentID(int parentID, SecurityGraphNodeDescriptor childDescriptor, string connectionString)
        {
            // Comment and Review rows link by document ID while a Document node's ID is a revision
            // ID, so the parent ID is converted before querying child rows.
            switch (childDescriptor.SecurableType)
            {
                case SecurableObjectType.Comment:
                case SecurableObjectType.Review:
                    // Returns -1 when the revision has no document, and the child query then looks
                    // for rows with a parent ID of -1.
                    return SecurityGraphProvider.GetDocumentIdForRevisionID(parentID, connectionString);
                default:
                    return parentID;
            }
        }

        public static SecurityGraphNode GetNode(SecurableObjectType type, int instanceID, string connectionString)
        {
            // The concrete node class is chosen before the row is read, so the Document-only cast
            // below is valid for that type.
            SecurityGraphNode node = GetNode(type);

            // Only documents need a connectionstring.
            if (type == SecurableObjectType.Document)
            {
                ((DocumentSecurityGraphNode)node).ConnectionString = connectionString;
            }
            
            SecurityGraphNodeDescriptor descriptor = SecurityGraphNodeDescriptor.GetMappingForType(type);
            // If no row matches instanceID the dictionary is empty and Populate receives no
            // fields.
            Dictionary<string, object> row = SecurityGraphProvider.GetRow(descriptor, instanceID, connectionString);

            node.Populate(row);

            return node;
        }

        /// <summary>
        /// Exposed so that we can get explicit dynamic types within the libabry.
        /// </summary>
        /// <param name="type">The instance type to retrieve.</param>
        /// <returns>An instance of the appropriate <see cref="SecurityGraphNode"/> type.</returns>
        private static SecurityGraphNode GetNode(SecurableObjectType type)
        {
            switch (type)
            {
                case SecurableObjectType.Document:
                    return new DocumentSecurityGraphNode();

                case SecurableObjectType.PersonRelatedPerson:
                    return new PersonRelatedPersonSecurityGraphNode();

            }

            return new SecurityGraphNode(type);

        }


        public static List<SecurityGraphNode> GetChildNodes(
            SecurableObjectType childType, SecurityGraphNode parent, string connectionString)
        {
            List<SecurityGraphNode> rv = new List<SecurityGraphNode>();

            SecurityGraphNodeDescriptor mapping = SecurityGraphNodeDescriptor.GetMappingForType(childType);
            // The parent's ID is taken as it was populated; for Document parents that is a
            // revision ID.
            int parentID = ResolveParentID(parent.ID, mapping, connectionString);
            List<Dictionary<string, object>> rows =
                SecurityGraphProvider.GetChildRows(mapping, parentID, connectionString);

            rows.ForEach(
                (row) =>
                {
                    // A new node is built per row so each child keeps its own populated values.
                    SecurityGraphNode node = GetNode(childType);
                    if (childType == SecurableObjectType.Document)
                        ((DocumentSecurityGraphNode)node).ConnectionString = connectionString;
                    node.Populate(row);
                    rv.Add(node);
                }
            );
            return rv;
        }
    }
}
