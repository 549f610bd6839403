/*
 * Models one field comparison that can render itself as text and test itself against a dictionary
 * of field values. Verb and VerbCollection list the operators offered for each data type. Every
 * SimpleCondition constructor funnels into the one taking a data type, field name, operator and
 * values, and symbols are turned into operators by Verb.GetCode. Evaluate strips the Not bit and
 * routes by the runtime type of the looked-up value to string, date or numeric checks against
 * Values, then reapplies negation. ToString builds subject, quantifier, operator word and value
 * list according to Format flags, using the LookupValues provider for captions.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

using OblaVo.Metadata;
using OblaVo.Utilities;

namespace OblaVo.Filters.Conditions
{

	#region SimpleCondition
	/// <summary>
	/// Represents a simple, or atomic, condition which can be
	/// characterized as a triple with a subject, a predicate and
	/// an object.
	/// The subject is the name of the data field that is to be examined.
	/// The predicate is the symbol which represents the desired comparison.
	/// The object provides the criteria therein with which the comparison is to
	/// test.
	/// </summary>
	/// <include file='../Filters/Conditions/SimpleCondition.xml' path='class[@name="SimpleCondition"]/item[@name="Source Code"]/*' />
    [Serializable]
    public class SimpleCondition : Condition
	{
		DataType mDataType;
		string mFieldName;
		Operator mCode;
		Quantifier mQuantifier;
		/// <summary>
		/// Operands in order; Arity minus one of them are shown and compared, e.g. Between reads
		/// Values[0] and Values[1].
		/// </summary>
		ArrayList mValues;

		/// <summary>
		/// An empty field name with Operator.Any, which IsNull treats as no restriction.
		/// </summary>
		public SimpleCondition()
			: this(string.Empty)
		{
		}

		public SimpleCondition(string fieldName)
			: this(fieldName, Operator.Any)
		{
		}

		/// <summary>
		/// An unrecognised symbol maps to Operator.Any through Verb.GetCode.
		/// </summary>
		public SimpleCondition(string fieldName, char symbol)
			: this(fieldName, Verb.GetCode(symbol))
		{
		}

		public SimpleCondition(string fieldName, string symbol)
			: this(fieldName, Verb.GetCode(symbol))
		{
		}

		public SimpleCondition(string fieldName, Operator code)
			: this(fieldName, code, null)
		{
		}

		public SimpleCondition(string fieldName, char symbol, params object[] values)
			: this(fieldName, Verb.GetCode(symbol), values)
		{
		}

		public SimpleCondition(string fieldName, string symbol, params object[] values)
			: this(fieldName, Verb.GetCode(symbol), values)
		{
		}

		public SimpleCondition(string fieldName, Operator code, params object[] values)
			: this(DataType.Default, fieldName, code, values)
		{
		}

		public SimpleCondition(DataType dataType, string fieldName, char symbol)
			: this(dataType, fieldName, Verb.GetCode(symbol))
		{
		}

		public SimpleCondition(DataType dataType, string fieldName, string symbol)
			: this(dataType, fieldName, Verb.GetCode(symbol))
		{
		}

		public SimpleCondition(DataType dataType, string fieldName, Operator code)
			: this(dataType, fieldName, code, null)
		{
		}

		public SimpleCondition(DataType dataType, string fieldName, char symbol, params object[] values)
			: this(dataType, fieldName, Verb.GetCode(symbol), values)
		{
		}

		public SimpleCondition(DataType dataType, string fieldName, string symbol, params object[] values)
			: this(dataType, fieldName, Verb.GetCode(symbol), values)
		{
		}


		public SimpleCondition(DataType dataType, string fieldName, Operator code, params object[] values)
		{
			// The data type is set before values are added because AddValues switches it to Date
			// when a value is a DateTime or Period, overriding the argument.
			DataType = dataType;
			mFieldName = fieldName;
			mCode = code;
			mValues = new ArrayList();
			AddValues(values);
		}

		#region Schema

        /// <summary>
        /// Operand count including the field itself, one more than the number of values used: 1 for
        /// Any, Empty, Null and the like, 3 for Between, 2 otherwise.
        /// </summary>
        int Arity { get { return Verb.GetArity(Code); } }

		/// <summary>
		/// Gets or sets the data type of the examined field.
		/// </summary>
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

		/// <summary>
		/// Gets or sets the name of the examined field.
		/// </summary>
        public string FieldName
		{
			get
			{
				return mFieldName;
			}
			set
			{
				mFieldName = value;
			}
		}
		#endregion Schema

		#region Function
		public override void Invert()
		{
			// XOR toggles only the Not bit, so calling Invert twice restores the original code.
			Code ^= Operator.Not;
		}

		protected override bool IsNull {
			// Any, negated or not, places no restriction.
			get { return (Code & ~Operator.Not) == Operator.Any; }
		}

		/// <summary>
		/// Gets or sets a comparison symbol suggesting how each database value will be compared to the any condition value(s).
		/// </summary>
        public Operator Code
		{
			get
			{
				return mCode;
			}
			set
			{
				mCode = value;
			}
		}

		public Quantifier Quantifier
		{
			get
			{
				// A stored quantifier reads as Omitted while the current type and operator do not
				// allow one. Changing Code or DataType can make it reappear.
				if (!this.QuantifierAllOK)
					return Quantifier.Omitted;
				else
					return this.mQuantifier;
			}
			set
			{
				this.mQuantifier = value;
			}
		}

		public bool QuantifierAllOK {
			get {
				// Text, two- and four-digit year and lookup fields allow a quantifier only for
				// equality, negated or not. Memo never allows one. Every other type allows it for
				// any code other than exactly Empty or Null.
				switch (DataType) {
					case DataType.Text:
					case DataType.Year2:
					case DataType.Lookup:
					case DataType.Year4:
						return (this.Code & ~Operator.Not) == Operator.EqualTo;
					case DataType.Memo:
						return false;
					default:
						return this.Code != Operator.Empty && this.Code != Operator.Null;
				}
			}
		}
		#endregion Function

		#region Settings
		public IList Values { get { return mValues; } }
		private void AddValues(IList values)
		{
			if (values != null)
				foreach (object value in values) {
					mValues.Add(value);
					// Any date or period value turns the condition into a Date comparison,
					// whatever data type was passed in.
					if (value is DateTime || value is Period)
						mDataType = DataType.Date;
				}
		}

		public object GetValue(int index)
		{
			// An index past the end returns null, which GetValueText shows as <empty>.
			if (index >= Values.Count)
				return null;
			else
				return Values[index];
		}
		#endregion Settings
		#region Object

		public string GetFieldText() { return GetFieldText(Format.Default); }
		private string GetFieldText(Format flags)
		{
			// Raw skips captions and returns the stored name unchanged.
			if ((flags & Format.Raw) != 0) return FieldName;

			string result = string.Empty;
			ILookupValues lookupProvider = this.LookupValues;
			if (lookupProvider != null)
				result = lookupProvider.GetFieldCaption(FieldName);

			// When there is no provider or it gives an empty caption, the text after the last dot
			// is used. Orders.Customer.Name becomes Name, and a name without dots is kept whole.
			if (result == string.Empty)
				result = Regex.Match(FieldName, @"[^.]*$").ToString();

			return result;
		}

		private string GetValueText(int index, Format flags)
		{
			object value = GetValue(index);
			if (value == null)
				return "<empty>";
			else if (value is Period)
				return ((Period)value).Caption;
			else if (value is DateTime)
			{
				DateTime date = (DateTime)value;
				// A value at midnight prints as a short date (format d); any other time uses short
				// date and time (format g), both in the current culture.
				return date.ToString(date.TimeOfDay == TimeSpan.Zero ? "d" : "g");
			}
			else if ((value is int && (flags & Format.Raw) == 0))
			{
				// Integers are shown as lookup captions unless Raw is set; if the provider throws,
				// the number's own text is used.
				ILookupValues lookupProvider = this.LookupValues;
				if (lookupProvider != null)
					try {
						return lookupProvider.GetValueCaption(FieldName, (int)value);
					} catch (Exception) { }
			}
		
			return value.ToString();
		}

		public override string ToString(Format flags)
		{
			StringBuilder result = new StringBuilder();
			// '(flags & Format.NoSubject) == 0' means Subject wanted
			if ((flags & Format.NoSubject) == 0)
				// append FieldName text
				result.AppendFormat("{0} ", GetFieldText(flags));

			// '(flags & Format.NoPredicate) == 0' means Predicate wanted
			if ((flags & Format.NoPredicate) == 0)
			{
				// The quantifier word comes first, and only when a quantifier is allowed.
				if (this.Quantifier != Quantifier.Omitted)
					result.AppendFormat
						("{0} ", Words.Say(this.Quantifier));

				// '(flags & Format.Abbreviate) != 0' means abbreviated format wanted
				bool abbreviate = (flags & Format.Abbreviate) != 0;
				// working copy of the operator that may be modified before output
				Operator expr = Code;
				// for a default comparison keep only the negation flag
				if (abbreviate && (expr & Operator.Default) != 0)
					expr &= Operator.Not;

				// With Abbreviate set, a code carrying the Default flag is cut down to its Not
				// bit. A plain default comparison therefore prints no operator, and a negated one
				// renders only Not.
				if (expr != Operator.None)
				{
					// want 'Word' term/sentence
					string symbol = Words.Symbol(DataType, expr);
					// A symbol is preferred; the full word is used when Words.Symbol returns an
					// empty string.
					result.Append(symbol != string.Empty ? symbol : Words.Say(DataType, expr)).Append(' ');
				}

				// Prepend and append all text elements with this delimiter
				string delimiter = ((flags & Format.QuoteValues) != 0 ? "\"" : string.Empty);

				// Prints Arity minus one values, each wrapped in the delimiter and joined by " &
				// ", or " ... " when abbreviated, with nothing after the last. Between with 1 and
				// 5 and QuoteValues gives "1" & "5".
				for (int index = 0; index < Arity - 1; index++)
					result.AppendFormat(
						"{0}{1}{0}{2}", delimiter, GetValueText(index, flags), (index < Arity - 2 ? (abbreviate ? " ... " : " & "): string.Empty));
			}

			// Removes the space left after the last part.
			return result.ToString().TrimEnd();
		}

		#region IO

		public static SimpleCondition FromStream(System.IO.Stream stream)
		{
			// Yields null when the stream holds a different Condition type, since as is used
			// instead of a cast.
			return Condition.FromStream(stream) as SimpleCondition;
		}

		public static SimpleCondition FromXml(System.IO.Stream stream)
		{
			return Condition.FromXml(stream) as SimpleCondition;
		}
		#endregion IO
		#endregion Object
		#region Evaluate

		public override bool Evaluate(System.Collections.IDictionary data)
		{
			bool result = true;
			// A field absent from the data does not restrict, so the condition passes.
			if (data.Contains(FieldName))
			{
				Operator code = (Code & ~Operator.Not);
				object value = data[FieldName];
				// A DateTime.MinValue value counts as no date: it fails every comparison except
				// Empty and Null. The early return bypasses negation, so a negated comparison
				// fails too.
				if (value is DateTime)
					switch (code)
					{
						case Operator.Empty:
						case Operator.Null:
							break;
						default:
							if ((DateTime)value == DateTime.MinValue)
								return false;
							break;
					}
				// code equals Code only when Not is clear, so the raw outcome is kept for a plain
				// operator and flipped for a negated one. Example: EqualTo with Not on a matching
				// value gives true == false, i.e. false.
				result = EvaluateAll(value, code) == (code == Code);
			}

			return result;
		}

		private bool EvaluateAll(object value, Operator code)
		{
			// True operators read the value as a bool directly.
			if (code == Operator.True)
				return (bool)value;
			else if (value is string) return EvaluateString((string)value, code);
			else if (value is DateTime) return EvaluateDate((DateTime)value, code);
		
			// Anything else is compared as a number. If conversion or the comparison throws, the
			// condition passes.
			try {
				return EvaluateNumber(Convert.ToDouble(value), code);
			} catch { }
			return true;
		}

		private bool EvaluateDate(DateTime value, Operator code)
		{
			switch (code)
			{
				case Operator.Empty:
				case Operator.Null:
					// DateTime.MinValue stands for an empty date.
					return value == DateTime.MinValue;
				case Operator.EqualTo:
					return EqualTo(value);
				case Operator.GreaterThan:
					return GreaterThan(value);
				case Operator.LessThan:
					return LessThan(value);
				case Operator.Between:
					return Between(value);
				case Operator.Within:
					return Within(value);
				case Operator.UpTo:
					return UpTo(value);
				case Operator.Since:
					return Since(value);
				default:
					// Operators not handled for dates always pass.
					return true;
			}
		}

		private bool EvaluateNumber(double value, Operator code)
		{
			switch (code)
			{
				case Operator.Empty:
				case Operator.Null:
					// Numbers use -1 as the empty marker.
					return value == -1;
			}
			// Values[0] is read before the operator is checked, so every non-empty numeric
			// comparison needs at least one value.
			double expected = Convert.ToDouble(Values[0]);
			switch (code)
			{
				case Operator.EqualTo:
					return value == expected;
				case Operator.LessThan:
					return value < expected;
				case Operator.GreaterThan:
					return value > expected;
				case Operator.Between:
					// Between is inclusive at both ends: 5 passes for 1 to 5.
					return value >= expected && value <= Convert.ToDouble(Values[1]);
				default:
					return true;
			}
		}

		private bool EvaluateString(string value, Operator code)
		{
			switch (code)
			{
				case Operator.Empty:
				case Operator.Null:
					return value == null || value == string.Empty;
			}
			string expected = Values[0].ToString();
			switch (code)
			{
				case Operator.EqualTo:
					// Comparisons are case-sensitive. Equality is ordinal, while StartsWith,
					// EndsWith and IndexOf with a string argument use the current culture.
					return value == expected;
				case Operator.StartingWith:
					return value.StartsWith(expected);
				case Operator.EndingWith:
					return value.EndsWith(expected);
				case Operator.Containing:
					return value.IndexOf(expected) >= 0;
				default:
					return true;
			}
		}

		private bool EqualTo(DateTime date)
		{
			DateTime expected = (DateTime)Values[0];
			// A midnight value means the whole day: anything from that midnight up to, but not
			// including, the next one matches. So 23:59 that day is equal and the next midnight is
			// not.
			if (expected.TimeOfDay.Ticks == 0)
			{
				DateTime last = expected.AddDays(+1);
				return (date.CompareTo(expected) > -1 && date.CompareTo(last) == -1);
			}
			else
				return (date.CompareTo(expected) == 0);
		}

		private bool LessThan(DateTime date)
		{
			DateTime expected = (DateTime)Values[0];
			// Strictly earlier; with a midnight value this means before that day starts.
			return (date.CompareTo(expected) == -1);
		}

		private bool GreaterThan(DateTime date)
		{
			DateTime expected = (DateTime)Values[0];
			// A midnight value means after the whole day, so the cutoff moves to the next midnight
			// and that instant counts. A value with a time is compared strictly.
			if (expected.TimeOfDay.Ticks == 0)
			{
				expected = expected.AddDays(+1);
				return (date.CompareTo(expected) > -1);
			}
			else
				return (date.CompareTo(expected) > 0);
		}

		private bool Between(DateTime date)
		{
			DateTime firstExpected = (DateTime)Values[0];
			DateTime secondExpected = (DateTime)Values[1];
			// The start is inclusive. A midnight end includes its whole day, while an end with a
			// time includes just that instant.
			if (secondExpected.TimeOfDay.Ticks == 0)
			{
				secondExpected = secondExpected.AddDays(1);
				return (date.CompareTo(firstExpected) > -1 && date.CompareTo(secondExpected) == -1);
			}
			else
				return (date.CompareTo(firstExpected) > -1 && date.CompareTo(secondExpected) < 1);
		}

		private bool Within(DateTime date)
		{
			Period period = (Period)Values[0];
			// The period is resolved against the current time on every call, so the result can
			// change as the clock moves.
			DateTimeRange expected = period.GetDateRange(DateTime.Now);
			DateTime last = expected.End;
			// A midnight end includes its whole day; otherwise both ends are inclusive.
			if (last.TimeOfDay.Ticks == 0)
			{
				if (date.CompareTo(expected.Start) > -1)
					return (date.CompareTo(expected.End.AddDays(1)) < 0);
				else
					return false;
			}
			else
				return (date.CompareTo(expected.Start) > -1 && date.CompareTo(expected.End) < 1);
		}

		private bool UpTo(DateTime date)
		{
			Period period = (Period)Values[0];
			DateTimeRange expected = period.GetDateRange(DateTime.Now);
			// Same end-of-day rule as Within: a midnight end reaches to just before the next
			// midnight.
			if (expected.End.TimeOfDay.Ticks == 0)
				return (date.CompareTo(expected.End.AddDays(1)) < 0);
			return (date.CompareTo(expected.End) < 1);
		}

		private bool Since(DateTime date)
		{
			Period period = (Period)Values[0];
			DateTimeRange expected = period.GetDateRange(DateTime.Now);
			// Only the start bound matters; on or after it passes.
			return (date.CompareTo(expected.Start) > -1);
		}
		#endregion Evaluate
	}
	#endregion Source Code

	#region extern ExtendedProperty

	#region Verb
	public class Verb
    {
        public const Operator Match = Operator.Not;

        private Operator mCode;
        private DataType mDataType;

        public Verb()
            : this(DataType.Default, Operator.Any)
        {
        }

        public Verb(DataType dataType, Operator code)
		{
			mDataType = dataType;
			mCode = code;
		}

        public int Arity { get { return GetArity(Code); } }

        public string Caption { get { return Words.Say(DataType, Code); } }

        public Operator Code
        {
            get
            {
                return this.mCode;
            }
            set
            {
                this.mCode = value;
            }
        }

        public DataType DataType
        {
            get
            {
                return this.mDataType;
            }
            set
            {
                this.mDataType = value;
            }
        }

        public int ImageIndex
        {
            get
            {
                return -1;
            }
        }

        public bool Negative { get { return !this.Positive; } }

        /// <summary>
        /// A verb is positive when the Not bit is clear.
        /// </summary>
        public bool Positive { get { return ((this.Code & Operator.Not) == 0); } }

        public override string ToString() { return this.Caption; }
        public static int GetArity(Operator code)
        {
            // The Not bit is ignored, so a negated operator has the same arity as its plain form.
            switch (code & ~Operator.Not)
            {
                case Operator.None:
                case Operator.True:
                case Operator.Empty:
                case Operator.Null:
                case Operator.Any:
                case Operator.XmlFieldExists:
                    return 1;
                case Operator.Between:
                    return 3;
                default:
                    return 2;
            }
        }

        public static Operator GetCode(char symbol) { return GetCode(string.Format("{0}", symbol)); }
        public static Operator GetCode(string symbol)
        {
            // Tries each single-bit operator below Not in ascending order, plain first and then
            // with Not, and returns the first whose symbol matches; an unknown symbol yields Any.
            // The loop relies on Not being a single bit above every operator bit.
            for (int code = 1; code != (int)Operator.Not; code <<= 1)
            {
                if (Words.Symbol((Operator)code) == symbol)
                    return (Operator)code;
                if (Words.Symbol((Operator)code ^ Operator.Not) == symbol)
                    return (Operator)code ^ Operator.Not;
            }
            return Operator.Any;
        }

        internal static Operator GetCodes(DataType dataType)
        {
            // Returns the mask of operators offered for a data type. Types not listed get None, so
            // a VerbCollection for them holds at most Any.
            switch (dataType)
            {
                case DataType.Boolean:
                    return Operator.True;
                case DataType.Integer:
                case DataType.Currency:
                case DataType.Float:
                    return Operator.Numeric;

                case DataType.Date:
                    return Operator.EqualTo | Operator.LessThan | Operator.GreaterThan | Operator.Between | Operator.Within | Operator.UpTo | Operator.Since | Operator.Empty;
                case DataType.Text:
                case DataType.Memo:
                    return Operator.Text;
                case DataType.Year2:
                case DataType.Year4:
                    return Operator.EqualTo | Operator.Empty;
                case DataType.Lookup:
                    return Operator.EqualTo | Operator.Within | Operator.Empty;
                case DataType.AlsaviaGUID:
                    return Operator.Empty;
                default: return Operator.None;
            }
        }
    }
	#endregion Verb

	#region Duration
	public class Duration
    {
    }
	#endregion Duration

	#region Hierarchy
	public class Hierarchy
    {
    }
	#endregion Hierarchy

	#region VerbCollection
	public class VerbCollection : System.Collections.CollectionBase
    {
        public VerbCollection()
        {
        }

        public VerbCollection(DataType dataType)
            : this(dataType, false)
        {
        }

        public VerbCollection(DataType dataType, bool nullable)
        {
			Operator codes = Verb.GetCodes(dataType);
            for (int pass = 1; pass <= 2; pass++)
            {
				// Pass 1 adds each allowed operator in ascending bit order, then Any if nullable;
				// pass 2 adds the same operators with Not set. Example: Year4 with nullable gives
				// five verbs, EqualTo and Empty in bit order, Any, then their two negations.
				for (int code = 1; code != (int)Operator.Not; code <<= 1)
                    if ((codes & (Operator)code) != 0)
						Add(dataType, (Operator)(code ^ (pass == 1 ? 0 : (int)Operator.Not)));
				if (nullable && pass == 1)
					Add(dataType, Operator.Any);
            }
        }

        public Verb this[int index]
        {
            get
            {
                return (Verb)this.List[index];
            }
            set
            {
                this.List[index] = value;
            }
        }

		public int Add(DataType dataType, Operator code) { return Add(new Verb(dataType, code)); }
        public int Add(Verb verb)
        {
            return this.List.Add(verb);
        }

        public Verb Find(Operator code)
        {
            foreach (Verb verb in this)
                if (verb.Code == code)
                    return verb;
            // An unmatched code falls back to the first verb, so IndexOf(Operator) returns 0
            // rather than -1 in a non-empty collection; only an empty collection gives null.
            return Count > 0 ? this[0] : null;
        }

		public int IndexOf(Verb verb)
        {
            return this.List.IndexOf(verb);
        }

        public int IndexOf(Operator code)
        {
			Verb verb = Find(code);
			return verb != null ? IndexOf(verb) : -1;
        }
    }
	#endregion VerbCollection
	#endregion extern ExtendedProperty
}
