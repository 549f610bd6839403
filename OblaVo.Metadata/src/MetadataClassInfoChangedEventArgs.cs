/*
 * Carries one ClassInfo change to MetadataClassInfoChanged handlers: what happened, the node it
 * happened to and that node's parent.
 */
namespace OblaVo.Metadata
{
    public class MetadataClassInfoChangedEventArgs
    {
        private ChangeType mChangeType;
        private ClassInfo mParentClassInfo;
        private ClassInfo mChangedClassInfo;

        public MetadataClassInfoChangedEventArgs(ChangeType changeType, ClassInfo parentClassInfo, ClassInfo changedClassInfo)
        {
            mChangeType = changeType;
            mParentClassInfo = parentClassInfo;
            mChangedClassInfo = changedClassInfo;
        }

        public ChangeType ChangeType
        {
            get
            {
                return mChangeType;
            }
        }

        /// <summary>
        /// Null for types added to or removed from the store itself, and for renames.
        /// </summary>
        public ClassInfo ParentClassInfo
        {
            get
            {
                return mParentClassInfo;
            }
        }

        public ClassInfo ChangedClassInfo
        {
            get
            {
                return mChangedClassInfo;
            }
        }
    }
}
