/*
 * Describes one field of a mapped type: its name, the table and column holding it, the type it
 * points to when it is a reference, the field shown for that reference, and its DataType. Only a
 * Name change is reported to the linked store. Equality and hashing go by Name alone.
 */
using System;

namespace OblaVo.Metadata
{
	[Serializable]
	public class MemberInfo
	{
        private const string EmptyMemberName = "NewMember";
        private string mName = string.Empty;
        private string mDbTable = string.Empty;
        private string mDbColumn = string.Empty;
        /// <summary>
        /// Empty means the member is not a reference; otherwise it holds the TypeName of the target
        /// ClassInfo, which lookups compare with ==.
        /// </summary>
        private string mReferenceType = string.Empty;
        private string mDisplayFieldName = string.Empty;
        /// <summary>
        /// New members default to String.
        /// </summary>
        private DataType mDataType = DataType.String;

        /// <summary>
        /// Set by ClassInfo when the member is added to, or linked through, a node that belongs to
        /// a store.
        /// </summary>
        internal MetadataStore mMetadataStore;

        public MemberInfo()
        {
            mName = EmptyMemberName;
        }

        public string Name
        {
            get
            {
                return mName;
            }
            // An unchanged name raises nothing; after a change, handlers already read the new
            // value.
            set
            {
                if (value != mName)
                {
                    mName = value;
                    if (mMetadataStore != null)
                    {
                        mMetadataStore.NotifyMemberInfoChanged(ChangeType.Changed, this);
                    }
                }
            }
        }

        public string DbTable
        {
            get
            {
                return mDbTable;
            }
            set
            {
                mDbTable = value;
            }
        }

        public string DbColumn
        {
            get
            {
                return mDbColumn;
            }
            set
            {
                mDbColumn = value;
            }
        }

        public string ReferenceType
        {
            get
            {
                return mReferenceType;
            }
            set
            {
                mReferenceType = value;
            }
        }

        public string DisplayFieldName
        {
            get
            {
                return mDisplayFieldName;
            }
            set
            {
                mDisplayFieldName = value;
            }
        }

        public DataType DataType
        {
            get
            {
                return mDataType;
            }
            set
            {
                mDataType = value;
            }
        }

        public override string ToString()
        {
            return "MemberInfo/" + mName.ToString();
        }

        /// <summary>
        /// Members with the same Name are equal even when their tables or columns differ, so a
        /// ClassInfo holds one member per name.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null || obj as MemberInfo == null) return false;
            return this.Name.Equals((obj as MemberInfo).Name);
        }

        public static bool operator ==(MemberInfo memberInfoA, MemberInfo memberInfoB)
        {
            return Object.Equals(memberInfoA, memberInfoB);
        }

        public static bool operator !=(MemberInfo memberInfoA, MemberInfo memberInfoB)
        {
            return !(memberInfoA == memberInfoB);
        }

        public override int GetHashCode()
        {
            return ("MemberInfo/" + mName.ToString()).GetHashCode();
        }
	}
}
