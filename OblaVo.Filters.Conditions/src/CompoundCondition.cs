/*
 * Groups child conditions under one Junction so that the group acts as a single Condition.
 * ConditionCollection holds the children and points each child's Parent at the owning compound.
 * Children are kept in the order they are added through Add or Insert, and the string overloads
 * first wrap their arguments in a SimpleCondition. Invert, ToString and Evaluate walk the children
 * in that order, and Evaluate stops at the first non-null child that decides the result.
 * Conjunction and Disjunction differ only in the junction their constructors set, And or Or.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Collections;
using OblaVo.Utilities;
using OblaVo.QueryBuilder;

namespace OblaVo.Filters.Conditions
{
    [Serializable()]
    public class CompoundCondition : Condition
    {
        #region Private Data

        /// <summary>
        /// Holds And or Or plus an optional Not flag, which Evaluate and ToString test apart from
        /// the And/Or part.
        /// </summary>
        private Junction mJunction;

        /// <summary>
        /// Built on first use by the Conditions getter; Count and Evaluate read the field directly
        /// so that they do not create it.
        /// </summary>
        private ConditionCollection mConditions;

        #endregion

        #region Constructors

        public CompoundCondition()
            : this(null) { }

        public CompoundCondition(params Condition[] conditions)
            : base()
        {
            // Set before any child is added, so a derived constructor that wants another junction
            // assigns it after base(conditions) returns, as Disjunction does.
            mJunction = Junction.And;

            // Add method has side-effects w.r.t. the Junction property.
            if (conditions != null)
                foreach (Condition c in conditions)
                    this.Add(c);
        }

        #endregion

        #region Properties

        public Junction Junction
        {
            get { return mJunction; }
            set { mJunction = value; }
        }

        #endregion

        #region Abstract Method Implementations

        /// <summary>
        /// Inverts in place by De Morgan's law: XOR with AndOr swaps And and Or, and each child is
        /// inverted recursively, so the existing tree is changed rather than copied.
        /// </summary>
        public override void Invert()
        {
            // A0 AND A1 = NOT(NOT(A0) OR NOT(A1))
            // A0 OR A1 = NOT(NOT(A0) AND NOT(A1))
            Junction ^= Junction.AndOr;
            foreach (Condition c in this)
            {
                c.Invert();
            }
        }

        /// <summary>
        /// True when at most one child is non-null, so an empty compound, or one whose children are
        /// all null, is degenerate; the loop stops at the second non-null child. Example: children
        /// (null, A, empty compound, B) return false at B.
        /// </summary>
        public bool IsDegenerate
        {
            get
            {
                int nonNullConditions = 0;
                foreach (Condition c in this)
                {
                    if (!Condition.Null(c))
                    {
                        if (++nonNullConditions > 1)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Null when there are no children or Condition.Null holds for every one; nested compounds
        /// recurse through Null, so a tree of empty compounds is null.
        /// </summary>
        protected override bool IsNull
        {
            get
            {
                foreach (Condition c in this)
                {
                    if (!Condition.Null(c))
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        #endregion

        #region Collection Members

        public ConditionCollection Conditions
        {
            get
            {
                // The Conditions property is never null
                if (mConditions == null)
                {
                    mConditions = new ConditionCollection(this);
                }
                return mConditions;
            }
        }

        /// <summary>
        /// Returns the new index, or -1 with nothing added when condition is null; the other Add
        /// overloads only build a SimpleCondition and come here.
        /// </summary>
        public int Add(Condition condition)
        {
            return this.Conditions.Add(condition);
        }

        public int Add(string expression)
        {
            return Add(new SimpleCondition(expression));
        }

        public int Add(string fieldName, char symbol)
        {
            return Add(new SimpleCondition(fieldName, symbol));
        }

        public int Add(string fieldName, string symbol)
        {
            return Add(new SimpleCondition(fieldName, symbol));
        }

        public int Add(string fieldName, Operator code)
        {
            return Add(new SimpleCondition(fieldName, code));
        }

        public int Add(string fieldName, char symbol, object value)
        {
            return Add(new SimpleCondition(fieldName, symbol, value));
        }

        public int Add(string fieldName, string symbol, object value)
        {
            return Add(new SimpleCondition(fieldName, symbol, value));
        }

        public int Add(string fieldName, Operator code, object value)
        {
            return Add(new SimpleCondition(fieldName, code, value));
        }

        public int Add(string fieldName, char symbol, object value1, object value2)
        {
            return Add(new SimpleCondition(fieldName, symbol, value1, value2));
        }

        public int Add(string fieldName, string symbol, object value1, object value2)
        {
            return Add(new SimpleCondition(fieldName, symbol, value1, value2));
        }

        public int Add(string fieldName, Operator code, object value1, object value2)
        {
            return Add(new SimpleCondition(fieldName, code, value1, value2));
        }

        /// <summary>
        /// Unlike Add, a null condition is dropped here with nothing to signal it.
        /// </summary>
        public void Insert(int index, Condition condition)
        {
            this.Conditions.Insert(index, condition);
        }

        /// <summary>
        /// Reads the field instead of Conditions, so asking for the count never creates an empty
        /// collection.
        /// </summary>
        public int Count
        {
            get
            {
                if (mConditions == null) return 0;
                return mConditions.Count;
            }
        }


        public IEnumerator GetEnumerator()
        {
            return this.Conditions.GetEnumerator();
        }

        public Condition this[int index]
        {
            get
            {
                return this.Conditions[index];
            }
        }

        #endregion

        #region Display

        /// <summary>
        /// Separates children with the junction's upper-case word from Words.Say and puts nested
        /// compounds in parentheses. When the Not flag is set, it wraps everything in NOT( ) and
        /// prints the junction without the flag. Example: a negated And over A and an Or of B and C
        /// gives NOT(A x (B y C)), where x and y are the words for And and Or.
        /// </summary>
        public override string ToString(Format flags)
        {
            StringBuilder sb = new StringBuilder();
            Junction j = this.Junction;
            bool invert = (j >= Junction.Not);
            if (invert)
            {
                sb.Append("NOT(");
                j ^= Junction.Not;
            }
            bool first = true;
            foreach (Condition condition in this)
            {
                // No separator goes before the first child, so an empty compound prints nothing,
                // or NOT() when negated.
                if (!first) sb.Append(' ').Append(Words.Say(j, TextCase.Upper)).Append(' ');
                bool compound = condition is CompoundCondition;
                if (compound) sb.Append('(');
                sb.Append(condition.ToString(flags));
                if (compound) sb.Append(')');

                first = false;
            }

            if (invert)
            {
                sb.Append(")");
            }
            return sb.ToString();
        }

        #endregion

        #region Serialization Members

        /// <summary>
        /// The as cast gives null when the stored root is another Condition type; reading still
        /// goes through the restricted binder.
        /// </summary>
        public static new CompoundCondition FromStream(Stream stream)
        {
            return Condition.FromStream(stream) as CompoundCondition;
        }

        public static new CompoundCondition FromXml(Stream stream)
        {
            return Condition.FromXml(stream) as CompoundCondition;
        }

        #endregion

        #region LiveCondition Methods

        /// <summary>
        /// Stops at the first non-null child whose value differs from the junction's neutral value,
        /// which is true under And and false under Or; null children are skipped. Example, Nand
        /// over A = true, B = false: isAnd and negated are both true, so resultIfNoneDecides is
        /// false. A gives true ^ true = false and is passed over, B gives true, and the method
        /// returns true. An empty And gives true and an empty Or false.
        /// </summary>
        public override bool Evaluate(System.Collections.IDictionary data)
        {
            var isAnd = ((Junction & ~Junction.Not) == Junction.And);

            var negated = ((Junction & Junction.Not) != 0);

            var resultIfNoneDecides = isAnd ^ negated;

            if (mConditions != null)
            {
                foreach (Condition condition in this.Conditions)
                {
                    if (!Condition.Null(condition) && (condition.Evaluate(data) ^ isAnd))
                    {
                        return !resultIfNoneDecides;
                    }
                }
            }
            return resultIfNoneDecides;
        }
        #endregion
    }


    [Serializable()]
    public class Conjunction : CompoundCondition
    {
        public Conjunction()
            : this(null) { }

        public Conjunction(params Condition[] conditions)
            : base(conditions) { }
    }

    [Serializable()]
    public class Disjunction : CompoundCondition
    {
        public Disjunction()
            : this(null) { }

        public Disjunction(params Condition[] conditions)
            : base(conditions)
        {
            this.Junction = Junction.Or;
        }
    }

    /// <summary>
    /// Typed child list for a compound; Owner is the compound that its children get as their
    /// Parent.
    /// </summary>
    [Serializable()]
    public class ConditionCollection : System.Collections.CollectionBase
    {
        [Obsolete("mJunction is obsolete; use the parent CompoundCondition.Junction instead.")]
        private Junction mJunction;
        private CompoundCondition mOwner;


        public ConditionCollection()
            : this(null) { }

        public ConditionCollection(CompoundCondition owner)
        {
            mOwner = owner;
        }

        public Condition this[int index]
        {
            get { return (Condition)List[index]; }
            set { List[index] = value; }
        }

        [Obsolete("ConditionCollection.Junction is obsolete; use the parent CompoundCondition.Junction instead.")]
        public Junction Junction
        {
            get { return mJunction; }
            set { mJunction = value; }
        }

        public CompoundCondition Owner
        {
            get { return mOwner; }
        }

        /// <summary>
        /// Rejects null. Otherwise it sets Parent first, so the child's LookupValues getter already
        /// sees the owner, then copies the child's own provider up when neither the owner nor its
        /// ancestors have one. A condition added to a second compound keeps only the latest as
        /// Parent.
        /// </summary>
        private bool AcceptCondition(Condition condition)
        {
            bool accept = (condition != null);
            if (accept)
            {
                condition.Parent = this.Owner;

                // Propagate LookupValues upward if we don't have one but our
                // new condition does.
                if (this.Owner != null && this.Owner.LookupValues == null)
                    this.Owner.LookupValues = condition.LookupValues;
            }
            return accept;
        }

        public int Add(Condition condition)
        {
            if (!AcceptCondition(condition))
            {
                return -1;
            }
            return List.Add(condition);
        }

        public void Insert(int index, Condition condition)
        {
            if (AcceptCondition(condition))
            {
                List.Insert(index, condition);
            }
        }
    }
}
