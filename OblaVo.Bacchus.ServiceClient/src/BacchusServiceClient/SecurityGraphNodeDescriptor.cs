/*
 * Holds, for each securable object type, the table, key column, parent-link column and column list
 * that the provider turns into SQL, plus the child types to walk when building the security graph.
 * GetMappingForType builds a descriptor the first time a type is asked for, using the switch in
 * LoadMappingForType, and keeps it in a static concurrent cache, so later callers for that type
 * get the same shared instance. The factory passes that descriptor either to GetRow, to read one
 * node by its key, or to GetChildRows, to read every row whose parent column equals a parent
 * node's ID. A descriptor without a parent column is a root. Every other descriptor names the type
 * of its parent and is reached from a descriptor that lists it as a child.
 */
namespace BacchusServiceClient
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using OblaVo.Bacchus.Security.Common;

    /// <summary>
    /// Maps objecttypes to the table descriptions used to populate
    /// <see cref="SecurityGraphNode"/> instances.
    /// </summary>
    internal class SecurityGraphNodeDescriptor
    {
        /// <summary>
        /// Describe the node for this type.  For our purposes, a NodeType
        /// is considered the same as a <see cref="SecurableObjectType"/>.
        /// The caller is responsible for chacking correctness of the mapping.
        /// </summary>
        /// <returns>
        /// The corresponding <see cref="SecurityGraphNodeDescriptor"/>.
        /// </returns>
        /// <exception cref="ArgumentOutOfRangeException">
        /// When supplied type is not found to be supported.
        /// </exception>
        public static SecurityGraphNodeDescriptor GetMappingForType(
            SecurableObjectType securableObjectType)
        {
            // The check and the add are not atomic. Two threads can both miss and both build a
            // descriptor, but TryAdd stores only the first, and the indexer below returns that
            // stored one, so every caller still ends up with a single instance per type.
            if (!descriptorCache.ContainsKey(securableObjectType))
            {
                // LoadMappingForType runs before TryAdd, so for an unsupported type it throws here
                // and nothing is cached. Each later call for that type queries the switch again
                // and throws again.
                descriptorCache.TryAdd(
                    securableObjectType, 
                    LoadMappingForType(securableObjectType));
            }

            // The descriptor returned is the cached one, together with its arrays and child list.
            // Changing its properties or its ChildCollectionTypes list would therefore change what
            // every later caller for that type sees.
            return descriptorCache[securableObjectType];
        }

        /// <summary>
        /// Indicates whether this node is a root node with no parents.
        /// </summary>
        public bool IsRootType
        {
            get
            {
                // Seven types in LoadMappingForType leave ParentIDField unset and are therefore
                // roots: Document, ApprovalCycle, Person, Incident, EquipmentItem, Occurrence and
                // OccurrenceIncident. A root descriptor must not be given to GetChildRows, because
                // that query filters on this field.
                return string.IsNullOrEmpty(ParentIDField);
            }
        }

        /// <summary>
        /// Gets the ordered list of fields to select in order to retrieve
        /// all of the necessary info from a row within a data set of this type.
        /// </summary>
        public string[] SelectFields { get; protected set; }

        /// <summary>
        /// Specified if this is a property of a node type and links to it.
        /// Think 'foreignkey'.  All <see cref="SecurityGraphNodeDescriptor"/>
        /// instances should indicate what field links them to their
        /// parent node, except for root-level descriptors.
        /// </summary>
        public string ParentIDField { get; protected set; }

        /// <summary>
        /// The related table name from which to retrieve row information.
        /// </summary>
        public string TableName { get; protected set; }

        /// <summary>
        /// Indicates the primary key field for the table represented by this node.
        /// </summary>
        public string PKField { get; protected set; }

        /// <summary>
        /// If this node type links to child items,
        /// then should hold the appropriate data needed for looup
        /// </summary>
        public List<SecurableObjectType> ChildCollectionTypes { get; protected set; }

        /// <summary>
        /// Gets the type.
        /// </summary>
        public SecurableObjectType SecurableType { get; protected set; }

        /// <summary>
        /// Gets the type contained by the parent.
        /// </summary>
        public SecurableObjectType ParentSecurableType { get; protected set; }

        /// <summary>
        /// Filled lazily by GetMappingForType. Once an entry is stored it is never replaced or
        /// removed for the life of the process, and it is shared by all connection strings.
        /// </summary>
        private static readonly ConcurrentDictionary<SecurableObjectType, SecurityGraphNodeDescriptor> descriptorCache =
            new ConcurrentDictionary<SecurableObjectType, SecurityGraphNodeDescriptor>();

        /// <summary>
        /// Builds a new descriptor for one type using object initialisers. Calling this directly
        /// bypasses the cache and yields a separate instance. Every SelectFields entry must be a
        /// real column of TableName, because GetRow and GetChildRows select exactly these names and
        /// then read each one back from the reader by name.
        /// </summary>
        private static SecurityGraphNodeDescriptor LoadMappingForType(SecurableObjectType securableObjectType)
        {
            // Every case returns directly, so only a type that has no case here falls through to
            // the throw after the switch.
            switch (securableObjectType)
            {
                // A Document node's row comes from the Revision table by ID, and ResolveParentID
                // treats the Document node's ID as a revision ID. Four of its child types link by
                // RevisionID-style columns and use that ID as is, while Comment and Review link by
                // DocumentID and are translated first. For a Document node with ID 12, CopyHolder
                // children are rows of CopyHolder with RevisionID = 12, whereas Comment children
                // are rows of DocumentNote whose DocumentID equals the DocumentID stored on
                // Revision 12.
                case SecurableObjectType.Document:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "Revision",
                            PKField = "ID",
                            SelectFields = new[] { "ID", "OwnerPersonID", "AuthorPersonID", "CreatedByPersonID", "StatusID" },
                            ChildCollectionTypes = new List<SecurableObjectType>
                                {
                                    SecurableObjectType.DocumentChangeRequest,
                                    SecurableObjectType.Comment,
                                    SecurableObjectType.Review,
                                    SecurableObjectType.CopyHolder,
                                    SecurableObjectType.NotifiedOnly,
                                    SecurableObjectType.Action
                                }
                        };

                // Links to its Document parent through RaisedAgainstRevisionID, which holds a
                // revision ID and so needs no translation. Like every descriptor that sets no
                // ChildCollectionTypes, this one leaves that list null, so code walking child
                // types must test for null before iterating.
                case SecurableObjectType.DocumentChangeRequest:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "ChangeRequest",
                            PKField = "ID",
                            SelectFields = new[] { "ID", "RaisedByPersonID", "OwnerPersonID", "RaisedAgainstRevisionID" },
                            ParentIDField = "RaisedAgainstRevisionID",
                            ParentSecurableType = SecurableObjectType.Document
                        };

                // CopyHolder and NotifiedOnly share one column layout, and both hang off the
                // Document through RevisionID.
                case SecurableObjectType.CopyHolder:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "CopyHolder",
                            PKField = "ID",
                            SelectFields = new[] { "ID", "PersonID", "RevisionID" },
                            ParentIDField = "RevisionID",
                            ParentSecurableType = SecurableObjectType.Document
                        };

                // Same shape and parent link as CopyHolder, read from its own table.
                case SecurableObjectType.NotifiedOnly:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "NotifiedOnly",
                            PKField = "ID",
                            SelectFields = new[] { "ID", "PersonID", "RevisionID" },
                            ParentIDField = "RevisionID",
                            ParentSecurableType = SecurableObjectType.Document
                        };

                // The parent column is DocumentID, which is why ResolveParentID handles Comment.
                // Otherwise the Document node's revision ID would be compared against a document
                // ID column.
                case SecurableObjectType.Comment:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "DocumentNote",
                            PKField = "ID",
                            SelectFields = new[] { "ID", "CreatedByPersonID", "DocumentID" },
                            ParentIDField = "DocumentID",
                            ParentSecurableType = SecurableObjectType.Document
                        };

                // The parent column is RevisionID, so the Document node's ID is used directly.
                case SecurableObjectType.Action:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "DocumentAction",
                            PKField = "ID",
                            SelectFields = new[]
                                { "ID", "CreatedByPersonID", "OwnerPersonID", "RevisionID" },
                            ParentIDField = "RevisionID",
                            ParentSecurableType = SecurableObjectType.Document
                        };


                // A Review is both a child and a parent. As a child of Document it is linked by
                // DocumentID and so translated by ResolveParentID. As a parent it owns
                // ReviewAction rows, which point to the DocumentReview key.
                case SecurableObjectType.Review:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "DocumentReview",
                            PKField = "ID",
                            SelectFields = new[] { "ID", "ReviewedByPersonID", "DocumentID" },
                            ParentIDField = "DocumentID",
                            ParentSecurableType = SecurableObjectType.Document,
                            ChildCollectionTypes = new List<SecurableObjectType> { SecurableObjectType.ReviewAction }
                        };

                // Points back to its Review through ReviewID. ResolveParentID only translates
                // Comment and Review, so the Review node's ID is used unchanged.
                case SecurableObjectType.ReviewAction:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "DocumentReviewAction",
                            PKField = "ID",
                            SelectFields = new[]
                               { "ID", "CreatedByPersonID", "ReviewerPersonID", "ReviewID" },
                            ParentIDField = "ReviewID",
                            ParentSecurableType = SecurableObjectType.Review
                        };

                // IsRootType is true for this type even though RevisionID is among its selected
                // columns, because ParentIDField is unset. The Document descriptor does not list
                // ApprovalCycle among its child types either.
                case SecurableObjectType.ApprovalCycle:
                    return new SecurityGraphNodeDescriptor
                            {
                                SecurableType = securableObjectType,
                                TableName = "ApprovalCycle",
                                PKField = "ID",
                                SelectFields = new[] { "ID", "InitiatorPersonID", "RevisionID" },
                                ChildCollectionTypes = new List<SecurableObjectType> { SecurableObjectType.Approval }
                            };

                // Child of ApprovalCycle through ApprovalCycleID. SelectFields is set last here,
                // but the order of initialisers does not change the descriptor.
                case SecurableObjectType.Approval:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "ApprovalItem",
                            PKField = "ID",
                            ParentIDField = "ApprovalCycleID",
                            ParentSecurableType = SecurableObjectType.ApprovalCycle,
                            SelectFields = new[] { "ID", "NotifiedPersonID", "ApprovalCycleID" }
                        };

                // Root of the person subtree. Its two child types link by different columns:
                // PersonNote by PersonID and PersonRelatedPerson by RelatedPersonID.
                case SecurableObjectType.Person:
                    return new SecurityGraphNodeDescriptor
                    {
                        SecurableType = securableObjectType,
                        TableName = "Person",
                        PKField = "ID",
                        SelectFields = new[] { "ID", "CreatedByPersonID" },
                        ChildCollectionTypes = new List<SecurableObjectType>
                            {
                                SecurableObjectType.PersonNote,
                                SecurableObjectType.PersonRelatedPerson
                            }
                    };

                // Child rows are those of PersonNote whose PersonID equals the parent Person
                // node's ID.
                case SecurableObjectType.PersonNote:
                    return new SecurityGraphNodeDescriptor
                    {
                        SecurableType = securableObjectType,
                        TableName = "PersonNote",
                        PKField = "ID",
                        ParentIDField = "PersonID",
                        ParentSecurableType = SecurableObjectType.Person,
                        SelectFields = new[] { "ID", "CreatedByPersonID", "PersonID" }
                    };

                // A link table with no ID column, so PersonID acts as the key for GetRow and
                // RelatedPersonID as the parent link. For Person 5, the child rows are those with
                // RelatedPersonID = 5, each read as PersonID and RelatedPersonID. GetRow by
                // PersonID reads only the first matching row. The factory builds these nodes as
                // PersonRelatedPersonSecurityGraphNode rather than as the base node type.
                case SecurableObjectType.PersonRelatedPerson:
                    return new SecurityGraphNodeDescriptor
                    {
                        SecurableType = securableObjectType,
                        TableName = "xPersonRelatedPerson",
                        PKField = "PersonID",
                        ParentIDField = "RelatedPersonID",
                        ParentSecurableType = SecurableObjectType.Person,
                        SelectFields = 
                            new[]
                                {
                                    "PersonID", "RelatedPersonID"
                                }
                    };

                // Root of the incident subtree. Stage and IncidentNote both link back to it
                // through IncidentID.
                case SecurableObjectType.Incident:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "Incident",
                            PKField = "ID",
                            SelectFields = new[]
                                {
                                    "ID", "IncidentSourceTypeID", "RaisedAgainstDepartmentID", "RaisingPersonID",
                                    "OwnerPersonID", "CreatedByPersonID"
                                },
                            ChildCollectionTypes = new List<SecurableObjectType>
                                {
                                    SecurableObjectType.Stage,
                                    SecurableObjectType.IncidentNote
                                }
                        };

                // Child rows are those of IncidentNote whose IncidentID equals the parent Incident
                // node's ID.
                case SecurableObjectType.IncidentNote:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "IncidentNote",
                            PKField = "ID",
                            ParentIDField = "IncidentID",
                            ParentSecurableType = SecurableObjectType.Incident,
                            SelectFields = new[] { "ID", "CreatedByPersonID", "IncidentID" }
                        };


                // Middle level of the chain Incident, Stage, IncidentLogItem. A Stage node's ID is
                // the IncidentStage key that its log items point to.
                case SecurableObjectType.Stage:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "IncidentStage",
                            PKField = "ID",
                            ParentIDField = "IncidentID",
                            ParentSecurableType = SecurableObjectType.Incident,
                            SelectFields = new[]
                                { "ID", "CreatedByPersonID", "OwnerPersonID", "IncidentID" },
                            ChildCollectionTypes = new List<SecurableObjectType>
                                {
                                    SecurableObjectType.IncidentLogItem
                                }
                        };

                // Stored in IncidentStageAction and linked to its stage through IncidentStageID.
                // It is the leaf of the incident chain.
                case SecurableObjectType.IncidentLogItem:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "IncidentStageAction",
                            PKField = "ID",
                            ParentIDField = "IncidentStageID",
                            ParentSecurableType = SecurableObjectType.Stage,
                                SelectFields = new[]
                                    { "ID", "CreatedByPersonID", "OwnerPersonID", "IncidentStageID" }
                        };

                // ParentIDField is unset, so IsRootType is true for this type whatever
                // ParentSecurableType holds. Its only child type is ActivityDefinition.
                case SecurableObjectType.EquipmentItem:
                    return new SecurityGraphNodeDescriptor
                        {
                                SecurableType =  securableObjectType,
                            TableName = "EquipmentItem",
                            PKField = "ID",
                            ParentSecurableType = SecurableObjectType.EquipmentItem,
                            SelectFields = new[]
                                { "ID", "OwnerPersonID", "CreatedByPersonID",
                                    "EquipmentItemTypeID", "DepartmentID" },
                            ChildCollectionTypes =
                                new List<SecurableObjectType> 
                                { 
                                    SecurableObjectType.ActivityDefinition 
                                }
                        };

                // Middle level of the chain EquipmentItem, ActivityDefinition, Activity. It links
                // up through EquipmentItemID.
                case SecurableObjectType.ActivityDefinition:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "ActivityDefinition",
                            PKField = "ID",
                            ParentIDField = "EquipmentItemID",
                            ParentSecurableType = SecurableObjectType.EquipmentItem,
                            SelectFields = new[] { "ID", "OwnerPersonID", "EquipmentItemID" },
                            ChildCollectionTypes = new List<SecurableObjectType>
                                {
                                    SecurableObjectType.Activity
                                }
                        };

                // Leaf of the equipment chain, found through ActivityDefinitionID.
                case SecurableObjectType.Activity:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "ActivityItem",
                            PKField = "ID",
                            SelectFields = new[]
                                { "ID", "OwnerPersonID", "ActivityDefinitionID", "PerformedByPersonID" },
                            ParentIDField = "ActivityDefinitionID",
                            ParentSecurableType = SecurableObjectType.ActivityDefinition
                        };

                // A root with neither a parent column nor child types. Of the provider's two row
                // queries, only GetRow can use this descriptor.
                case SecurableObjectType.Occurrence:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "Occurrence",
                            PKField = "ID",
                            SelectFields = new[]
                                {
                                        "ID", "ReportedByPersonID", "RecordedByPersonID",
                                        "ReportTypeID", "StatusID", "IsRejected",
                                        "IncidentID"
                                    }
                        };

                // Root of an incident chain with its own tables. No other descriptor names it as a
                // child, and it is separate from the Incident descriptor.
                case SecurableObjectType.OccurrenceIncident:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "OccurrenceIncident",
                            PKField = "ID",
                            SelectFields = new[]
                                { "ID", "ReportTypeID", "OwnerPersonID", "DepartmentID", "CreatedByPersonID" },
                            ChildCollectionTypes = new List<SecurableObjectType>
                                {
                                    SecurableObjectType.OccurrenceIncidentStage
                                }
                        };

                // Uses a column named IncidentID, as Stage does, but here it points to
                // OccurrenceIncident. ParentSecurableType, not the column name, tells the two
                // links apart.
                case SecurableObjectType.OccurrenceIncidentStage:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "OccurrenceIncidentStage",
                            PKField = "ID",
                            ParentIDField = "IncidentID",
                            ParentSecurableType = SecurableObjectType.OccurrenceIncident,
                            SelectFields = new[]
                                { "ID", "CreatedByPersonID", "OwnerPersonID", "IncidentID" },
                            ChildCollectionTypes = new List<SecurableObjectType>
                                {
                                    SecurableObjectType.OccurrenceIncidentAction,
                                    SecurableObjectType.OccurrenceIncidentFinding
                                }
                        };

                // Linked to its stage through StageID. It shares that column name with
                // OccurrenceIncidentFinding, the stage's other child type.
                case SecurableObjectType.OccurrenceIncidentAction:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "OccurrenceIncidentAction",
                            PKField = "ID",
                            ParentIDField = "StageID",
                            ParentSecurableType = SecurableObjectType.OccurrenceIncidentStage,
                            SelectFields = new[]
                                { "ID", "CreatedByPersonID", "OwnerPersonID", "StageID" }
                        };

                // Same parent link as OccurrenceIncidentAction, with RaisedByPersonID in place of
                // OwnerPersonID.
                case SecurableObjectType.OccurrenceIncidentFinding:
                    return new SecurityGraphNodeDescriptor
                        {
                            SecurableType = securableObjectType,
                            TableName = "OccurrenceIncidentFinding",
                            PKField = "ID",
                            ParentIDField = "StageID",
                            ParentSecurableType = SecurableObjectType.OccurrenceIncidentStage,
                            SelectFields = new[]
                                { "ID", "CreatedByPersonID", "RaisedByPersonID", "StageID" }
                        };

            }

            // Reached for any SecurableObjectType value without a case above, such as
            // DocumentIntermediateRevision.
            throw new ArgumentOutOfRangeException(
                string.Format(
                "Type '{0}' was not found, and so no SecurityGraphNodeDescriptor could be loaded.", securableObjectType));
        }
    }
}
