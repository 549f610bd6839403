/*
 * Carries one MemberInfo change to MetadataMemberInfoChanged handlers: the kind of change and the
 * member.
 */
namespace OblaVo.Metadata
{
    public class MetadataMemberInfoChangedEventArgs
    {
        private MemberInfo mChangedMemberInfo;
        private ChangeType mChangeType;

        public MetadataMemberInfoChangedEventArgs(ChangeType type, MemberInfo changed)
        {
            mChangeType = type;
            mChangedMemberInfo = changed;
        }

        public ChangeType ChangeType
        {
            get
            {
                return mChangeType;
            }
        }

        /// <summary>
        /// No owning type is given; for a rename, Name already holds the new value.
        /// </summary>
        public MemberInfo ChangedMemberInfo
        {
            get
            {
                return mChangedMemberInfo;
            }
        }
    }
}
