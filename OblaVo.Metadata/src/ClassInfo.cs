/*
 * Describes one mapped type as a node in a tree: the table and key column it maps to, its
 * MemberInfo items and its nested ClassInfo items, each kept in an ArrayList. Lookups by name go
 * through hashtables rebuilt from those lists on every call. A node becomes linked to a
 * MetadataStore through SetMetadataStore or by being added under a linked parent. Once linked,
 * adding, removing or renaming reports to that store's events; before that, changes raise nothing.
 * Equality and hashing use TypeName alone, so the lists ignore a second item with the same name.
 */
using System;
using System.Collections;

namespace OblaVo.Metadata
{
	[Serializable]
	public class ClassInfo
	{
        /// <summary>
        /// Default TypeName, so a new node has a non-empty name and a usable hash before it is
        /// renamed.
        /// </summary>
        private const string EmptyClassName = "NewType";
        private string mTypeName = string.Empty;
        private string mMappingTable = string.Empty;
        private string mPrimaryKeyColumn = string.Empty;
        /// <summary>
        /// Lookup tables rebuilt from the lists on each use, so items added, removed or renamed are
        /// seen by GetClassInfo and GetMember.
        /// </summary>
        private Hashtable mMembers;
        private ArrayList mMembersList;
        private Hashtable mClassInfos;
        private ArrayList mClassInfosList;

        /// <summary>
        /// Null until the node is linked to a store; each notify call below checks it first, so an
        /// unlinked node changes silently.
        /// </summary>
        internal MetadataStore mMetadataStore;

		/// <summary>
		/// Chains to the parameterless constructor so both lists exist before the three fields are
		/// overwritten.
		/// </summary>
		public ClassInfo(string typeName, string table, string keyColumn) : this()
		{
            mTypeName = typeName;
			mMappingTable = table;
			mPrimaryKeyColumn = keyColumn;
		}

        public ClassInfo()
        {
            mTypeName = EmptyClassName;
            mMembersList = new ArrayList();
            mClassInfosList = new ArrayList();
        }

        /// <summary>
        /// Contains goes through Equals, so a child whose TypeName matches one already present is
        /// ignored without error. When this node is linked, the child is linked before Added fires,
        /// so handlers see it attached, and the event names this node as ParentClassInfo.
        /// </summary>
        public void AddClassInfo(ClassInfo info)
        {
            if (!mClassInfosList.Contains(info))
            {
                mClassInfosList.Add(info);
                if (mMetadataStore != null)
                {
                    // The child's own members and nested types join the store with it.
                    info.SetMetadataStore(mMetadataStore);
                    mMetadataStore.NotifyClassInfoChanged(ChangeType.Added, this, info);
                }
            }
        }

        /// <summary>
        /// Matching is by TypeName, so any node with the same name removes the listed one. The
        /// removed child keeps its own store link.
        /// </summary>
        public void RemoveClassInfo(ClassInfo info)
        {
            if (mClassInfosList.Contains(info))
            {
                mClassInfosList.Remove(info);
                if (mMetadataStore != null)
                {
                    mMetadataStore.NotifyClassInfoChanged(ChangeType.Removed, this, info);
                }
            }
        }

        /// <summary>
        /// Same rules as AddClassInfo, matched by member Name; the member event carries no parent.
        /// </summary>
        public void AddMember(MemberInfo member)
        {
            if (!mMembersList.Contains(member))
            {
                mMembersList.Add(member);
                if (mMetadataStore != null)
                {
                    member.mMetadataStore = mMetadataStore;
                    mMetadataStore.NotifyMemberInfoChanged(ChangeType.Added, member);
                }
            }
        }

        public void RemoveMember(MemberInfo member)
        {
            if (mMembersList.Contains(member))
            {
                mMembersList.Remove(member);
                if (mMetadataStore != null)
                {
                    mMetadataStore.NotifyMemberInfoChanged(ChangeType.Removed, member);
                }
            }
        }

        /// <summary>
        /// Hashtable lookup over direct children only: an unknown name gives null, and a null name
        /// throws ArgumentNullException.
        /// </summary>
        public ClassInfo GetClassInfo(string name)
        {
            return ClassInfos[name] as ClassInfo;
        }

        public MemberInfo GetMember(string name)
        {
            return Members[name] as MemberInfo;
        }

		/// <summary>
		/// True only when name, table and key each hold a non-blank character; a key of "  " fails.
		/// A null value throws on Trim.
		/// </summary>
		public bool IsValid()
		{
			return TypeName.Trim().Length > 0 &&
				   MappingTable.Trim().Length > 0 &&
				   PrimaryKey.Trim().Length > 0;
		}

        /// <summary>
        /// Returns the single member whose ReferenceType equals typeName, or null if there is none.
        /// Members.Values comes back in hash order, so on a second match the search restarts in
        /// list order and returns the first listed match.
        /// </summary>
        public MemberInfo GetMemberReferencingType(string typeName)
        {
            MemberInfo found = null;

            foreach (object obj in Members.Values)
            {
                MemberInfo member = obj as MemberInfo;
                if (member != null)
                {
                    if (member.ReferenceType == typeName)
                    {
                        if (found != null)
                        {
                            // if multiple classInfos reference one global lookup then we don't know
                            // which ClassInfo it is coming from, so we need to return the first one
                            // that match we find in the one we found earlier
                            return GetFirstMemberReferencingType(typeName);
                        }
                        found = member;
                    }
                }
            }
            return found;
        }

        private MemberInfo GetFirstMemberReferencingType(string typeName)
        {
            foreach (MemberInfo member in MembersList)
            {
                if (member.ReferenceType == typeName)
                {
                    return member;
                }
            }
            return null;
        }

        public override string ToString()
        {
            return "ClassInfo/" + mTypeName.ToString();
        }

        /// <summary>
        /// Two nodes are equal when their TypeNames match, whatever their tables, keys or contents.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null || obj as ClassInfo == null) return false;
            return this.TypeName.Equals((obj as ClassInfo).TypeName);
        }

        /// <summary>
        /// Object.Equals gives true for two nulls and false when only one is null before calling
        /// Equals, so comparing with null does not throw.
        /// </summary>
        public static bool operator ==(ClassInfo classInfoA, ClassInfo classInfoB)
        {
            return Object.Equals(classInfoA, classInfoB);
        }

        public static bool operator !=(ClassInfo classInfoA, ClassInfo classInfoB)
        {
            return !(classInfoA == classInfoB);
        }

        /// <summary>
        /// Built like ToString, so equal TypeNames give equal hashes, matching Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return ("ClassInfo/" + mTypeName.ToString()).GetHashCode();
        }

        /// <summary>
        /// Recurses through every nested node and sets each member's link, so a whole subtree joins
        /// a store in one call.
        /// </summary>
        internal void SetMetadataStore(MetadataStore metadataStore)
        {
            mMetadataStore = metadataStore;

            foreach (ClassInfo info in ClassInfosList)
            {
                info.SetMetadataStore(metadataStore);
            }

            foreach (MemberInfo member in MembersList)
            {
                member.mMetadataStore = metadataStore;
            }
        }

        /// <summary>
        /// The live list: adding to it directly skips the duplicate check and events, though
        /// GetClassInfo still sees the item.
        /// </summary>
        public ArrayList ClassInfosList
        {
            get
            {
                return mClassInfosList;
            }
        }

        public ArrayList MembersList
        {
            get
            {
                return mMembersList;
            }
        }

        public string TypeName
        {
            get
            {
                return mTypeName;
            }
            set
            {
                // Only an actual change raises Changed, and it is sent with a null parent.
                if (value != mTypeName)
                {
                    mTypeName = value;
                    if (mMetadataStore != null)
                    {
                        mMetadataStore.NotifyClassInfoChanged(ChangeType.Changed, null, this);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike TypeName, changes to MappingTable and PrimaryKey raise no event.
        /// </summary>
        public string MappingTable
        {
            get
            {
                return mMappingTable;
            }
            set
            {
                mMappingTable = value;
            }
        }

        public string PrimaryKey
        {
            get
            {
                return mPrimaryKeyColumn;
            }
            set
            {
                mPrimaryKeyColumn = value;
            }
        }

        /// <summary>
        /// Rebuilt on every read; when two items share a TypeName, the one earlier in the list is
        /// kept. Each lookup costs a pass over the list.
        /// </summary>
        internal Hashtable ClassInfos
        {
            get
            {
                mClassInfos = new Hashtable();
                foreach (ClassInfo info in mClassInfosList)
                {
                    if (mClassInfos[info.TypeName] == null)
                    {
                        mClassInfos.Add(info.TypeName, info);
                    }
                }

                return mClassInfos;
            }
        }

        internal Hashtable Members
        {
            get
            {
                mMembers = new Hashtable();
                foreach (MemberInfo info in mMembersList)
                {
                    if (mMembers[info.Name] == null)
                    {
                        mMembers.Add(info.Name, info);
                    }
                }

                return mMembers;
            }
        }
	}
}
