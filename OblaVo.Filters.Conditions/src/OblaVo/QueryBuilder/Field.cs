/*
 * Describes fields by path, each with alias, format, summary, grouping, ordering, hierarchy and
 * top settings, and gathers them in a FieldCollection that acts as their owner. Adding a field to
 * the collection sets its owner. The field's Group getter then asks that owner whether a summary
 * on another field forces this one into grouping. Both constructors take loosely typed argument
 * lists and dispatch on each argument's runtime type. The collection round-trips through a binary
 * formatter or a lazily built, shared XmlSerializer that also registers the condition types.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using OblaVo.Filters.Conditions;
using OblaVo.Utilities;

namespace OblaVo.QueryBuilder
{
	#region Source Code: Field
	/// <summary>
	/// <para>The <see cref="Field"/> class associates a <see cref="Path"/> property with
    /// alias, format, grouping, ordering and summary settings.</para>
	/// </summary>
    [Serializable]
    public class Field
    {
        bool mAggregateChildren;

        string mAlias;

        DateTimeFormat mDateTimeFormat;

        Group mGroup;

		/// <summary>
		/// Composite format applied to the path's ';'-separated segments in ToString; the default
		/// {0} shows only the first segment.
		/// </summary>
		private string mFormat = "{0}";

		Order mOrder;

        /// <summary>
        /// Set by FieldCollection.Add, by its indexer, or by passing the collection to the
        /// constructor; the Group getter reads it to decide forced grouping.
        /// </summary>
        [XmlIgnore]
        FieldCollection mOwner;

		int mParentID;

		string mParentIDPath;

		string mPath;

		Summary mSummary;

		int mTop;

		/// <summary>
		/// Initializes a new empty instance of the Field
		/// class.
		/// </summary>
		public Field() : this(string.Empty)
		{
		}
		
		/// <summary>
		/// Initializes and assigns a new instance of the Field
		/// class. Afterwards, arguments are used to inject settings into the 
		/// Field instance. Valid arguments include:
		/// <list type="">
		/// 	<item>FieldCollection|<see cref="FieldCollection"/></item>
		/// 	<item>string</item>
		/// 	<item>DateTimeFormat|<see cref="DateTimeFormat"/></item>
		/// 	<item>Group|<see cref="Group"/></item>
		/// 	<item>Order|<see cref="Order"/></item>
		/// 	<item>Summary|<see cref="Summary"/></item>
		/// 	<item>bool</item>
		/// </list>
		/// </summary>
		/// <param name="values"></param>
		public Field(params object[] values)
		{
			// Every constructor runs this, since the parameterless one forwards an empty string.
			// Strings start empty rather than null, so the path test below works.
			mPath = mAlias = mParentIDPath = string.Empty;
			mParentID = int.MinValue;
			int index = 0;
			foreach (object value in values)
			{
				// A null argument throws ArgumentNullException naming its position; a type not
				// handled below throws ArgumentException.
				if (value == null)
					throw new ArgumentNullException(string.Format("Null parameter [{0}] in constructor Field(params object[]).", index));
				else if (value is FieldCollection)
					mOwner = (FieldCollection)value;
				else if (value is string) {
					// The first non-empty string becomes the path and every later string
					// overwrites the alias. An empty string while the path is still empty leaves
					// it empty, so the next string still becomes the path. Example: new
					// Field("Orders.Total", "Total") gives path Orders.Total and alias Total.
					if (mPath == string.Empty)
						mPath = (string)value;
					else
						mAlias = (string)value;
				}
				else if (value is DateTimeFormat)
					mDateTimeFormat = (DateTimeFormat)value;
				else if (value is Summary)
					mSummary = (Summary)value;
				else if (value is Group)
					mGroup = (Group)value;
				else if (value is Order)
					mOrder = (Order)value;
				else if (value is bool)
					mAggregateChildren = (bool)value;
				else
					throw new ArgumentException(string.Format("Invalid parameter {0} values[{1}] = {2} in constructor Field(params object[]).", value.GetType().FullName, index, value));

				index++;
			}
		}
        #region Schema

        public bool AggregateChildren
        {
            get
            {
                return this.mAggregateChildren;
            }
            set
            {
                this.mAggregateChildren = value;
            }
        }

        public Field SetAggregateChildren(bool aggregateChildren)
		{
			this.AggregateChildren = aggregateChildren;
			return this;
		}

        public string Alias
        {
            get
            {
                return mAlias;
            }
            set
            {
                mAlias = value;
            }
        }

        public Field SetAlias(string alias)
		{
			this.Alias = alias;
			return this;
		}
		
        public Field Clone()
        {
            // Copies every setting except the owner, so the clone is unowned until added to a
            // collection. Group is read through its getter, so a field that was only forced into
            // grouping becomes explicitly Group.Yes in the clone.
            return new Field().SetPath(Path).SetAlias(Alias).SetFormat(Format).SetDateTimeFormat(this.DateTimeFormat).SetSummary(this.Summary).SetGroup(this.Group).SetOrder(this.Order).SetAggregateChildren(this.AggregateChildren).SetParentID(this.ParentID).SetParentIDPath(this.ParentIDPath).SetTop(this.Top);
        }

        public DateTimeFormat DateTimeFormat
        {
            get
            {
                return this.mDateTimeFormat;
            }
            set
            {
                this.mDateTimeFormat = value;
            }
        }

        public Field SetDateTimeFormat(DateTimeFormat dateTimeFormat)
        {
            this.DateTimeFormat = dateTimeFormat;
            return this;
        }

        public string Format
        {
            get
            {
                return this.mFormat;
            }
            set
            {
                this.mFormat = value;
            }
        }

        public Field SetFormat(string format)
		{
			this.Format = format;
			return this;
		}
        #endregion Schema

		#region Function

        public Group Group
        {
            get
            {
                // A field is grouped when set to Group.Yes or when its owner's ForceGroup says so.
                // The stored value is left untouched, so the forced grouping disappears once no
                // other field has a summary. Example: in a collection where one field has a
                // summary, a field with Summary.None reads Group.Yes.
                if (this.mGroup != Group.Yes && (this.Owner == null || !this.Owner.ForceGroup(this)))
                    return Group.No;
                else
                    return Group.Yes;
            }
            set
            {
                this.mGroup = value;
            }
        }

        public Field SetGroup(Group group)
        {
            this.Group = group;
            return this;
        }

        public Order Order
        {
            get
            {
                return this.mOrder;
            }
            set
            {
                this.mOrder = value;
            }
        }

        public Field SetOrder(Order order)
        {
            this.Order = order;
            return this;
        }

		internal FieldCollection Owner
        {
            get
            {
                return this.mOwner;
            }
            set
            {
                this.mOwner = value;
            }
        }
        #endregion Function

		#region Hierarchy
		public int ParentID
        {
            get
            {
                return this.mParentID;
            }
            set
            {
                this.mParentID = value;
            }
        }

        public Field SetParentID(int parentID)
		{
			this.ParentID = parentID;
			return this;
		}
	
		public string ParentIDPath
		{
			get
			{
				return this.mParentIDPath;
			}
			set
			{
				this.mParentIDPath = value;
			}
		}

        public Field SetParentIDPath(string parentIDPath)
		{
			this.ParentIDPath = parentIDPath;
			return this;
		}
		#endregion Hierarchy

		#region Conjunction
		public string Path
        {
            get
            {
                return this.mPath;
            }
            set
            {
                this.mPath = value;
            }
        }

        public Field SetPath(string path)
		{
			this.Path = path;
			return this;
		}

		public Summary Summary
        {
            get
            {
                return this.mSummary;
            }
            set
            {
                this.mSummary = value;
            }
        }

        public Field SetSummary(Summary summary)
        {
            this.Summary = summary;
            return this;
        }

		public int Top
        {
            get
            {
                return this.mTop;
            }
            set
            {
                this.mTop = value;
            }
        }

        public Field SetTop(int top)
        {
            this.Top = top;
            return this;
        }
        #endregion Conjunction

		#region Evaluate

        #region Object
		public override string ToString()
        {
            StringBuilder result = new StringBuilder();
			// The path is split on ';' and the segments become the format arguments, so Format
			// "{0} {1}" with path "A;B" gives "A B". A format that refers to more segments than
			// exist throws FormatException.
			if (!string.IsNullOrEmpty(this.Path))
                result.AppendFormat(this.Format, Path.Split(';'));

			// The summary wraps the text built so far: path Total with a summary whose text is Sum
			// gives Sum(Total).
			if (Summary != Summary.None) {
				result.Insert(0, '(');
				result.Insert(0, this.Summary.ToString());
				result.Append(')');
			}

			if (!string.IsNullOrEmpty(this.Alias))
				result.AppendFormat(" Alias '{0}'", this.Alias);

			// Uses the effective Group, so forced grouping also shows as +Group.
			if (Group != Group.No)
				result.Append(" +Group");

			if (Order != Order.None)
				result.AppendFormat(" +Order:{0}", this.Order);

			if (AggregateChildren)
				result.Append(" +AggregateChildren");

			return result.ToString();
		}
        #endregion Object
		#endregion Evaluate
	}
	#endregion

	#region FieldCollection
	/// <summary>
	/// A collection of <see cref="Field"/> objects.
	/// </summary>
    [Serializable]
    public class FieldCollection : System.Collections.CollectionBase
    {
        /// <summary>
        /// Guards the one-time creation of the shared XmlSerializer below.
        /// </summary>
        private static object xmlSerializerLock = new object();
        static System.Xml.Serialization.XmlSerializer mXmlSerializer;

        public FieldCollection() { }

        /// <summary>
        /// Strings and Field values add fields. A DateTimeFormat, Summary, Group, Order or bool
        /// argument configures the most recently added field, so each setting must follow the field
        /// it belongs to. Example: ("A", someOrder, "B") orders A, not B.
        /// </summary>
        public FieldCollection(params object[] values)
        {
            int index = 0;
            foreach (object value in values) {
                if (value == null) {
                    // The ArgumentException helper always throws, so construction stops at the
                    // first bad argument.
                    ArgumentException(index, null);
                } else if (value is ArrayList) {
                    // ArrayList items may only be Field or string; any other item, including null,
                    // throws with the whole list reported as the bad value.
                    foreach (object o in (ArrayList)value) {
                        if (o is Field)
                            Add((Field)o);
                        else if (o is string)
                            Add((string)o);
                        else
                            ArgumentException(index, value);
                    }
                } else if (value is Field)
                    Add((Field)value);
                else if (value is string)
                    Add(new Field(value));
                else if (this.Count > 0) {
                    // A setting given before any field exists falls through to the final else and
                    // throws.
                    Field field = this[this.Count - 1];
                    if (value is DateTimeFormat)
                        field.DateTimeFormat = (DateTimeFormat)value;
                    else if (value is Summary)
                        field.Summary = (Summary)value;
                    else if (value is Group)
                        field.Group = (Group)value;
                    else if (value is Order)
                        field.Order = (Order)value;
                    else if (value is bool)
                        field.AggregateChildren = (bool)value;
                    else
                        ArgumentException(index, value);
                } else
                    ArgumentException(index, value);

                index++;
            }
        }


        /// <summary>
        /// True when at least one field asks to aggregate children; an empty collection gives
        /// false.
        /// </summary>
        public bool AggregateChildren
        {
            get
            {
                foreach (Field field in this)
                    if (field.AggregateChildren)
                        return true;
                return false;
            }
        }

        private void ArgumentException(int index, object value) {
            if (value == null)
                throw new ArgumentNullException(string.Format("Null parameter [{0}] in constructor FieldCollection(params object[]).", index));
            else
                throw new ArgumentException(string.Format("Invalid parameter {0} values[{1}] = {2} in constructor FieldCollection(params object[]).", value.GetType().FullName, index, value));
        }

        /// <summary>
        /// A field without a summary must be grouped as soon as any field in the collection has a
        /// summary. A field that has its own summary is never forced.
        /// </summary>
        internal bool ForceGroup(Field field)
        {
            if (field.Summary == Summary.None)
                foreach (Field f in this)
                    if (f.Summary != Summary.None)
                        return true;
            return false;
        }


        /// <summary>
        /// Counts forced grouping too, because it reads each field's effective Group.
        /// </summary>
        public bool Grouped { get { return this.OfType<Field>().FirstOrDefault(f => f.Group != Group.No) != null; } }

        public int Add(string path) { return Add(new Field(path)); }
        public int Add(Field field)
        {
            // Setting the owner lets the field's Group getter consult this collection's
            // ForceGroup.
            field.Owner = this;
            return this.List.Add(field);
        }


        public Field this[int index]
        {
            get
            {
                return (Field)this.List[index];
            }
            set
            {
                this.List[index] = value;
                value.Owner = this;
            }
        }


        /// <summary>
        /// A new BinaryFormatter is made on each access. Its SavedConditionBinder resolves type
        /// names found in the stream when reading.
        /// </summary>
        protected static System.Runtime.Serialization.IFormatter Formatter { get { return new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter { Binder = new SavedConditionBinder() }; } }
        [XmlIgnore()]
        public static System.Xml.Serialization.XmlSerializer XmlSerializer
        {
            get
            {
                // Double-checked locking: the first read builds the serializer once under the
                // lock, and later reads reuse the cached static instance. The extra types are
                // registered alongside FieldCollection so their instances can be written and read.
                if (mXmlSerializer == null)
                {
                    lock (xmlSerializerLock)
                    {
                        if (mXmlSerializer == null)
                        {
                            mXmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(FieldCollection),
                                                            new Type[] { typeof(Field),
                                                                        typeof(SimpleCondition),
                                                                        typeof(Condition),
                                                                        typeof(Conjunction),
                                                                        typeof(Disjunction),
                                                                        typeof(Period),
                                                                        typeof(CompoundCondition),
                                                                        typeof(Summary),
                                                                        typeof(Operator),
                                                                        });
                        }
                    }
                }
                return mXmlSerializer;
            }
        }

		#region IO
        #region Methods
        #region Constructor

        public static FieldCollection FromStream(System.IO.Stream stream)
        {
            // Reads what SaveToStream writes. The result is cast, so a stream holding another root
            // type throws InvalidCastException.
            return (FieldCollection)(Formatter.Deserialize(stream));
        }

        public static FieldCollection FromXml(System.IO.Stream stream)
        {
            return FromXml(stream, null);
        }

        public static FieldCollection FromXml(System.IO.Stream stream, System.Xml.Serialization.XmlSerializer xmlSerializer)
		{
			// A null serializer means the shared default one.
			if (xmlSerializer == null) xmlSerializer = XmlSerializer;
			try
			{
				return (FieldCollection)(xmlSerializer.Deserialize(stream));
			}
			catch (System.Exception ex)
			{
				// Every failure, including malformed XML, surfaces as a SerializationException
				// whose text includes the original message.
				throw new System.Runtime.Serialization.SerializationException("Exception on XML DeSerializing FieldCollection " + ex.Message);
			}
		}
        #endregion Constructor

        #region Core

        public void SaveAsXml(System.IO.Stream stream) { SaveAsXml(stream, null); }

        public void SaveAsXml(System.IO.Stream stream, System.Xml.Serialization.XmlSerializer xmlSerializer)
        {
            if (xmlSerializer == null)
                xmlSerializer = XmlSerializer;
            // Uses the same default serializer as FromXml, so default output reads back with the
            // default reader.
            xmlSerializer.Serialize(stream, this);
        }

        public void SaveToStream(System.IO.Stream stream)
        {
            Formatter.Serialize(stream, this);
        }
        #endregion Core
        #endregion Methods
		#endregion IO
	}
	#endregion
}
