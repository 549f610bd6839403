/*
 * Defines the base node of a condition tree, which counts as null and evaluates to true. It has a
 * Parent link set by the owning compound and a LookupValues provider that falls back to the
 * nearest ancestor. The & and | operators combine nodes through Merge, which folds one operand
 * into a copy of a compound operand where it can, and ! and ~ return inverted deep copies. Clone,
 * FromStream and SaveToStream use a BinaryFormatter limited by SavedConditionBinder, while
 * SaveAsXml and FromXml share one lazily built XmlSerializer.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using OblaVo.Utilities;
using OblaVo.QueryBuilder;

namespace OblaVo.Filters.Conditions
{
    /// <summary>
    /// Provides all the basic functionality for a filter expression.
    /// </summary>
    [Serializable()]
    public class Condition
    {
        #region Private Data

        /// <summary>
        /// The binary formatter copies this field with the node, so a saved or cloned child carries
        /// copies of its ancestors as well.
        /// </summary>
        private CompoundCondition mParent;

        private string mDescription;

        /// <summary>
        /// Skipped by serialization, so clones and read-back conditions have no provider of their
        /// own; Merge puts it back after cloning.
        /// </summary>
        [NonSerialized()]
        private ILookupValues mLookupValues;

        private int mOptions;

        private Condition mGuardCondition;

        private static XmlSerializer mXmlSerializer;

        #endregion

        #region Constructors

        public Condition()
        {
        }

        public Condition(ILookupValues lookupValues)
        {
            mLookupValues = lookupValues;
        }

        #endregion

        #region Virtual and Abstract Methods

        public virtual void Invert()
        {

        }

        #endregion

        #region Query methods

        /// <summary>
        /// The base node carries no content, so it counts as null, and Null, Merge and the compound
        /// checks treat it like a null reference.
        /// </summary>
        protected virtual bool IsNull
        {
            get
            {
                return true;
            }
        }

        public static bool Null(Condition condition)
        {
            return (condition == null || condition.IsNull);
        }

        #endregion

        #region Methods for Building Conditions

        /// <summary>
        /// Inverts a deep copy and leaves c unchanged; c must not be a null reference. For a base
        /// Condition, whose Invert does nothing, the result is a plain copy.
        /// </summary>
        public static Condition operator !(Condition c)
        {
            Condition clone = c.Clone();
            clone.Invert();
            return clone;
        }

        public static Condition operator ~(Condition c)
        {
            return !c;
        }


        public static Condition operator &(Condition c1, Condition c2)
        {
            return Merge(c1, c2, Junction.And);
        }

        public static Condition operator |(Condition c1, Condition c2)
        {
            return Merge(c1, c2, Junction.Or);
        }

        /// <summary>
        /// If Null holds for one operand, the other operand itself is returned uncopied, and c2 is
        /// returned when both are null. Otherwise a compound operand whose junction already equals
        /// j, or which has fewer than two children, is copied, set to j and given the other operand
        /// as its last child, with c1 tried first. Example: (A &amp; B) &amp; C gives one
        /// Conjunction of A, B and C, while (A | B) &amp; C gives a new Conjunction of the Or and
        /// C.
        /// </summary>
        private static Condition Merge(Condition c1, Condition c2, Junction j)
        {
            if (Null(c1)) return c2;
            if (Null(c2)) return c1;

            CompoundCondition c = c1 as CompoundCondition;
            if (c != null)
            {
                if (c.Junction == j || c.Count < 2)
                {
                    // A copy takes the new term, so the operand stays as it was.
                    c = (CompoundCondition)c.Clone();
                    // Restores the provider the copy lost. It is taken from c1's getter, so it
                    // includes one inherited from c1's parents.
                    c.LookupValues = c1.LookupValues;
                    c.Junction = j;
                    // c2 is added uncopied, so its Parent now points at the new compound.
                    c.Add(c2);
                    return c;
                }
            }
            c = c2 as CompoundCondition;
            if (c != null)
            {
                if (c.Junction == j || c.Count < 2)
                {
                    c = (CompoundCondition)c.Clone();
                    c.LookupValues = c2.LookupValues;
                    c.Junction = j;
                    c.Add(c1);
                    return c;
                }
            }

            // Neither operand could take the other, so a new two-child node is built. Nand and Nor
            // become De Morgan forms over inverted copies, and any other junction gives null.
            switch (j)
            {
                case Junction.And: return new Conjunction(c1, c2);
                case Junction.Or: return new Disjunction(c1, c2);
                case Junction.Nand: return new Disjunction(!c1, !c2);
                case Junction.Nor: return new Conjunction(!c1, !c2);
            }
            return null;
        }

        #endregion

        #region Members for Introspection


        internal CompoundCondition Parent
        {
            get { return mParent; }
            set { mParent = value; }
        }


        /// <summary>
        /// Follows Parent links up to the topmost node; a node without a parent is its own root.
        /// </summary>
        protected Condition Root
        {
            get
            {
                Condition root = this, r = null;
                do
                {
                    r = root; root = root.Parent;
                }
                while (root != null);
                return r;
            }
        }

        public string Description
        {
            get { return mDescription; }
            set { mDescription = value; }
        }

        // No serialization because we cannot serialize the call context that might
        // appear as a UserVariable -- besides, getting the LookupValues value
        // should  be avoided during and just after persistence for optimal object-
        // graph instantiation.
        [XmlIgnore()]
        public ILookupValues LookupValues
        {
            get
            {
                if (mLookupValues != null) return mLookupValues;
                // If we don't have a lookup value provider but our parent does,
                // answer it.
                if (Parent != null) return Parent.LookupValues;
                return null;
            }
            set
            {
                mLookupValues = value;
            }
        }

        #endregion

        #region Display

        public override string ToString()
        {
            if (string.IsNullOrEmpty(Description))
            {
                return ToString(Format.Default);
            }

            return Description;
        }

        public virtual string ToString(Format flags)
        {
            return string.Empty;
        }

        #endregion

        #region Tag

        public object Tag
        {
            get;
            set;
        }

        #endregion

        #region Options

        public int Options
        {
            get { return mOptions; }
            set { mOptions = value; }
        }

        #endregion

        #region Serialization Methods

        protected static IFormatter Formatter
        {
            get
            {
                // Only the types that a saved condition or field collection holds are made.
                return new BinaryFormatter { Binder = new SavedConditionBinder() };
            }
        }

        private static object xmlSerializerLock = new object();

        [XmlIgnore()]
        public static XmlSerializer XmlSerializer
        {
            // Double-checked locking builds the serializer once for all callers. Its known-types
            // list must name every derived type that can appear in the XML, or XmlSerializer
            // rejects it.
            get
            {
                if (mXmlSerializer == null)
                {
                    lock (xmlSerializerLock)
                    {
                        if (mXmlSerializer == null)
                        {
                            mXmlSerializer = new XmlSerializer(typeof(Condition),
                                new Type[] { typeof(Period),
                                    typeof(SimpleCondition),
                                    typeof(CompoundCondition),
                                    typeof(Conjunction),
                                    typeof(Disjunction),
                                    typeof(Field) });
                        }
                    }
                }
                return mXmlSerializer;
            }
        }

        // Deserialize with embedded assembly info.
        public static Condition FromStream(Stream stream)
        {
            // Throws if the root object is not a Condition; the binder throws earlier for any type
            // outside the allowed set.
            return (Condition)Formatter.Deserialize(stream);
        }

        // Deserialize with XmlSerializer.
        public static Condition FromXml(Stream stream)
        {
            return FromXml(stream, XmlSerializer);
        }

        public static Condition FromXml(Stream stream, XmlSerializer xmlSerializer)
        {
            return (Condition)xmlSerializer.Deserialize(stream);
        }

        public void SaveAsXml(Stream stream)
        {
            SaveAsXml(stream, XmlSerializer);
        }

        public void SaveAsXml(Stream stream, XmlSerializer xmlSerializer)
        {
            xmlSerializer.Serialize(stream, this);
        }

        // Serialize with embedded assembly info.
        public void SaveToStream(Stream stream)
        {
            Formatter.Serialize(stream, this);
        }

        /// <summary>
        /// Makes a deep copy by a binary round trip through memory, rewound before reading.
        /// Everything reachable is copied, including Parent ancestors, Tag and GuardCondition, so
        /// Tag must hold a serializable type the binder accepts; LookupValues is dropped.
        /// </summary>
        public Condition Clone()
        {
            using (MemoryStream clonestream = new MemoryStream())
            {
                this.SaveToStream(clonestream);
                clonestream.Seek(0, SeekOrigin.Begin);
                return Condition.FromStream(clonestream);
            }
        }

        #endregion

        #region LiveCondition Methods

        public Condition GuardCondition
        {
            get
            {
                return mGuardCondition;
            }
            set
            {
                mGuardCondition = value;
            }
        }

        public virtual bool Evaluate(System.Collections.IDictionary data)
        {
            return true;
        }

        #endregion
    }

    /// <summary>
    /// Binds the types that a saved condition or field collection holds: this library's own,
    /// Period, Periods, DataType and ArrayList. Any other type stops the read.
    /// </summary>
    internal sealed class SavedConditionBinder : SerializationBinder
    {
        private static readonly Type[] mSavedTypes = { typeof(Period), typeof(Periods), typeof(OblaVo.Metadata.DataType), typeof(System.Collections.ArrayList) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Only the simple assembly name is compared, so version, culture and public key token
            // do not affect the match.
            string name = new System.Reflection.AssemblyName(assemblyName).Name;
            // Any type of this library's own assembly binds by full name; an unknown name gives
            // null from GetType and falls through to the list.
            Type type = name == typeof(Condition).Assembly.GetName().Name ? typeof(Condition).Assembly.GetType(typeName) : null;
            if (type != null) return type;
            foreach (Type savedType in mSavedTypes)
                if (savedType.FullName == typeName && savedType.Assembly.GetName().Name == name) return savedType;
            throw new SerializationException(string.Format("A saved condition holds no {0}.", typeName));
        }
    }
}
