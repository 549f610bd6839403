/*
 * Holds the top-level ClassInfo list and raises events when types or members anywhere below it are
 * added, removed or renamed. Nodes reach the store through AddClassInfo or AddReferences, which
 * link whole subtrees so that their changes are routed back through the internal Notify methods.
 * The list can also be loaded once from XML through the Metadata setter, after which AddReferences
 * is needed to link the loaded nodes. Lookups by name use a hashtable rebuilt from the list each
 * time.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace OblaVo.Metadata
{
    [Serializable]
    public class MetadataStore
    {
        #region "private variables"

        /// <summary>
        /// Kept out of binary serialization along with the handler fields; it is rebuilt on every
        /// read anyway.
        /// </summary>
        [NonSerialized]
        private Hashtable mClassInfos;

        private ArrayList mClassInfosList;

        public delegate void MetadataClassInfoChangedHandler(object sender, MetadataClassInfoChangedEventArgs e);

        [NonSerialized]
        private MetadataClassInfoChangedHandler mMetadataClassInfoChangedHandlers;
        
        public delegate void MetadataMemberInfoChangedHandler(object sender, MetadataMemberInfoChangedEventArgs e);
        
        [NonSerialized]
        private MetadataMemberInfoChangedHandler mMetadataMemberInfoChangedHandlers;
        
        #endregion "private variables"

        #region "public events"

        /// <summary>
        /// Handlers are stored in a NonSerialized field, so subscribers are not carried along when
        /// the store is binary serialized.
        /// </summary>
        public event MetadataClassInfoChangedHandler MetadataClassInfoChanged
        {
            add
            {
                mMetadataClassInfoChangedHandlers += value;
            }
            remove
            {
                mMetadataClassInfoChangedHandlers -= value;
            }
        }

        public event MetadataMemberInfoChangedHandler MetadataMemberInfoChanged
        {
            add
            {
                mMetadataMemberInfoChangedHandlers += value;
            }
            remove
            {
                mMetadataMemberInfoChangedHandlers -= value;
            }
        }

        #endregion "public events"

        #region "Constructors etc"

        public MetadataStore()
        {
            mClassInfosList = new ArrayList();
        }

        /// <summary>
		/// Singleton instance
		/// </summary>
		public static readonly MetadataStore Instance = new MetadataStore();

        #endregion "Constructors etc"

        /// <summary>
        /// The duplicate check is by TypeName through ClassInfo.Equals; the node and its subtree
        /// are linked before Added fires with a null parent.
        /// </summary>
        public void AddClassInfo(ClassInfo info)
        {
            if (!mClassInfosList.Contains(info))
            {
                mClassInfosList.Add(info);
                info.SetMetadataStore(this);
                NotifyClassInfoChanged(ChangeType.Added, null, info);
            }
        }

        /// <summary>
        /// Only top-level entries are searched; nested nodes are removed through their parent
        /// ClassInfo.
        /// </summary>
        public void RemoveClassInfo(ClassInfo info)
        {
            if (mClassInfosList.Contains(info))
            {
                mClassInfosList.Remove(info);
                NotifyClassInfoChanged(ChangeType.Removed, null, info);
            }
        }

        /// <summary>
        /// Links every top-level node and its subtree to this store; call after loading through
        /// Metadata so later edits raise events.
        /// </summary>
        public void AddReferences()
        {
            foreach (ClassInfo info in mClassInfosList)
            {
                info.SetMetadataStore(this);
            }
        }

        /// <summary>
        /// Searches top-level types only; nested ones need ClassInfo.GetClassInfo. Gives null for
        /// an unknown name.
        /// </summary>
        public ClassInfo GetClassInfo(string name)
        {
            return ClassInfos[name] as ClassInfo;
        }

        #region "Notification methods"

        internal void NotifyClassInfoChanged(ChangeType changeType, ClassInfo parent, ClassInfo changedInfo)
        {
            OnMetadataClassInfoChanged(new MetadataClassInfoChangedEventArgs(changeType, parent, changedInfo));
        }

        private void OnMetadataClassInfoChanged(MetadataClassInfoChangedEventArgs eventArgs)
        {
            // With no subscribers the change is dropped silently.
            if (mMetadataClassInfoChangedHandlers != null)
            {
                mMetadataClassInfoChangedHandlers(this, eventArgs);
            }
        }

        internal void NotifyMemberInfoChanged(ChangeType changeType, MemberInfo member)
        {
            OnMetadataMemberInfoChanged(new MetadataMemberInfoChangedEventArgs(changeType, member));
        }

        private void OnMetadataMemberInfoChanged(MetadataMemberInfoChangedEventArgs eventArgs)
        {
            if (mMetadataMemberInfoChangedHandlers != null)
            {
                mMetadataMemberInfoChangedHandlers(this, eventArgs);
            }
        }

        #endregion "Notification methods"

        public string Metadata
        {
            get
            {
                return null;
            }
            set
            {

                // Loading only happens into an empty store; once any type is present, setting
                // Metadata has no effect.
                if (!HasData)
                {
                    MetadataStore store = null;

                    // deserialise the metadata
                    XmlSerializer xmlSer = new XmlSerializer(typeof(MetadataStore),
                        new Type[] { typeof(ClassInfo), typeof(MemberInfo) });
                    XmlReaderSettings settings = new XmlReaderSettings();
                    // DTDs are refused and no external resources are resolved while reading.
                    settings.DtdProcessing = DtdProcessing.Prohibit;
                    settings.XmlResolver = null;
                    // Read as text, so a declared utf-16 (what a StringWriter gives) is not refused.
                    using (XmlReader reader = XmlReader.Create(new StringReader(value), settings))
                    {
                        // The serializer builds a separate MetadataStore; only its list is kept.
                        store =  (MetadataStore) xmlSer.Deserialize(reader);
                    }

                    // An empty result leaves this store's list unchanged, and the adopted nodes
                    // are not linked to this store here.
                    if (store != null && store.HasData)
                    {
                        mClassInfosList = store.ClassInfosList;
                    }

                }
            }
        }

        public ArrayList ClassInfosList
        {
            get
            {
                return mClassInfosList;
            }
        }

        public bool HasData
        {
            get
            {
                // The MetadataHelper methods throw InvalidOperationException while this is false.
                return mClassInfosList.Count > 0;
            }
        }
        
        /// <summary>
        /// Built from the list on each use, so types added, removed, renamed or loaded are seen.
        /// </summary>
        internal Hashtable ClassInfos
        {
            get
            {
                mClassInfos = new Hashtable();
                foreach (ClassInfo info in mClassInfosList)
                {
                    // The first entry wins when two share a TypeName.
                    if (mClassInfos[info.TypeName] == null)
                    {
                        mClassInfos.Add(info.TypeName, info);
                    }
                }

                return mClassInfos;
            }
        }
    }
}
