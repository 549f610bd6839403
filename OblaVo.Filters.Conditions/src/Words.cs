/*
 * Turns filter-condition junctions, operators, quantifiers and tokens into display text, and
 * declares the enums, delegates and interfaces that conditions are built from. Say returns a word
 * or phrase from the embedded Words resources, while Symbol returns a short fixed code that
 * bypasses resources; when an operator has no code, Symbol falls back to Say. Junction and
 * operator phrases go through a static lexicon, built once on first use by pairing every
 * single-bit value, with and without the Not bit, with every DataType and storing each phrase's
 * resource string. A phrase with no resource entry comes back untranslated, and ToCase then
 * applies the requested casing.
 */
using System;
using System.Resources;
using System.Collections;
using System.Reflection;
using System.Text.RegularExpressions;

namespace OblaVo.Filters.Conditions
{
	public class Words
	{
		/// <summary>
		/// Set only while the lexicon is being built, because Add reads it; the Lexicon getter sets
		/// it back to null afterwards.
		/// </summary>
		private static ResourceManager Resources;
		/// <summary>
		/// Maps each English phrase to its resource string, or to null when the resources have
		/// none; filled lazily by Lexicon.
		/// </summary>
		private static Hashtable mLexicon;

		/// <summary>
		/// Uses the enum name as the resource key, with a new ResourceManager on each call; a name
		/// with no entry gives null.
		/// </summary>
		public static string Say(Quantifier quantifier)
		{
			ResourceManager manager = new ResourceManager("OblaVo.Filters.Conditions.Words", Assembly.GetExecutingAssembly());
			return manager.GetString(quantifier.ToString());
		}

		/// <summary>
		/// Uses the token's enum name, not its negative value, as the resource key.
		/// </summary>
		public static string Say(Token token)
		{
			ResourceManager manager = new ResourceManager("OblaVo.Filters.Conditions.Words", Assembly.GetExecutingAssembly());
			return manager.GetString(token.ToString());
		}

		public static string Say(Junction junction)
		{
			return Say(junction, TextCase.Default);
		}

		public static string Say(Junction junction, TextCase textCase)
		{
			// A junction with no resource entry, or no word at all, gives its untranslated word, as
			// the operator phrases do.
			string s = DoSay(junction);
			return ToCase(Translate(s) ?? s, textCase);
		}

		public static string Say(OblaVo.Metadata.DataType dataType, Operator code)
		{
			return Say(dataType, code, TextCase.Default);
		}

		/// <summary>
		/// Example: NotLessThan on a non-Period type gives the phrase "&gt;=", which is returned as
		/// is unless the lexicon holds a resource string for it.
		/// </summary>
		public static string Say(OblaVo.Metadata.DataType dataType, Operator code, TextCase textCase)
		{
			string s = DoSay(dataType, code, false);
			string t = Translate(s);
			return ToCase(t ?? s, textCase);
		}

		public static string Symbol(Junction junction)
		{
			return Symbol(junction, TextCase.Default);
		}

		/// <summary>
		/// Gives the untranslated English word, so Not, Nand, Nor and Unknown give an empty string.
		/// </summary>
		public static string Symbol(Junction junction, TextCase textCase)
		{
			return ToCase(DoSay(junction), textCase);
		}

		public static string Symbol(Operator code)
		{
			// Uses the DataType's default value, so the Period-only codes apply only if that
			// default is Period.
			return Symbol(default(OblaVo.Metadata.DataType), code);
		}

		public static string Symbol(OblaVo.Metadata.DataType dataType, Operator code)
		{
			string s = DoSay(dataType, code, true);
			// An empty code, as for Operator.None or a group such as Numeric, falls back to the
			// translated phrase, which for those is also empty.
			return s != string.Empty ? s : Say(dataType, code);
		}

		/// <summary>
		/// Title sentence-cases each run of word characters, so "and/or" becomes "And/Or" and "not
		/// empty" becomes "Not Empty".
		/// </summary>
		public static string ToCase(string text, TextCase textCase)
		{
			switch (textCase)
			{
				case TextCase.Upper:
					return text.ToUpper();
				case TextCase.Lower:
					return text.ToLower();
				case TextCase.Sentence:
					return ToSentenceCase(text);
				case TextCase.Title:
					return Regex.Replace(text, @"\w+", ToTitleCase);
				default:
					return text;
			}
		}

		#region Privates

		private static Hashtable Lexicon
		{
			get
			{
				// mLexicon is assigned before any Add call because Add reads Lexicon again; that
				// nested read sees the non-null table and returns it rather than rebuilding.
				if (mLexicon == null)
				{
					mLexicon = new Hashtable();
					Resources = new ResourceManager("OblaVo.Filters.Conditions.Words", Assembly.GetExecutingAssembly());
					Add("and", "or", "and/or", "not");
					// The first pass uses each bit as is; the second XORs in Operator.Not for the
					// negated form, so the bit 0x10000 combined with Not gives Operator.None.
					for (int i = 1; i <= 2; ++i)
					{
						Operator baseOperator = i == 1 ? Operator.None : Operator.Not;
						// j doubles from 1 to 2^30, and the next shift overflows to a negative int
						// and ends the loop, so 31 values are tried; most match no Operator case
						// and give empty phrases, which Add skips.
						for (int j = 1; j > 0; j <<= 1)
						{
							// This walks every DataType.
							foreach (OblaVo.Metadata.DataType dataType in Enum.GetValues(typeof(OblaVo.Metadata.DataType)))
							{
								Add(DoSay(dataType, (Operator)j ^ baseOperator, false));
							}
						}
					}
					Resources = null;
				}
				return mLexicon;
			}
		}

		private static void Add(params string[] words)
		{
			foreach (string word in words)
			{
				Add(word);
			}
		}

		/// <summary>
		/// Empty phrases are skipped. A repeated phrase, such as "=" from several data types,
		/// rewrites the same key; a phrase with no resource stores null, so Translate makes callers
		/// fall back to the English text.
		/// </summary>
		private static void Add(string word)
		{
			if (word != string.Empty)
			{
				Lexicon[word] = Resources.GetString(word);
			}
		}
		/// <summary>
		/// The result serves both as Symbol text and as the lexicon key; only And, Or and AndOr
		/// have words.
		/// </summary>
		private static string DoSay(Junction junction)
		{
			switch (junction)
			{
				case Junction.And:
					return "and";
				case Junction.Or:
					return "or";
				case Junction.AndOr:
					return "and/or";
				default:
					return string.Empty;
			}
		}

		/// <summary>
		/// The Not bit is split off first and picks the complementary code: NotLessThan
		/// (0x00010002) gives positive false and code LessThan, hence "ge" as a symbol or "&gt;="
		/// as a phrase. Period has its own symbols for the four comparisons; its other operators
		/// fall through to the general switch.
		/// </summary>
		private static string DoSay(OblaVo.Metadata.DataType dataType, Operator code, bool symbol)
		{
			bool positive = (code & Operator.Not) == 0;
			code &= ~Operator.Not;
			if (dataType == OblaVo.Metadata.DataType.Period)
			{
				switch (code)
				{
					case Operator.EqualTo:
						if (symbol)
						{
							return positive ? "don" : "dno";
						}
						return positive ? "=" : "<>";
					case Operator.LessThan:
						if (symbol)
						{
							return positive ? "dlt" : "dge";
						}
						return positive ? "<" : ">=";
					case Operator.GreaterThan:
						if (symbol)
						{
							return positive ? "dgt" : "dle";
						}
						return positive ? ">" : "<=";
					case Operator.Between:
						if (symbol)
						{
							return positive ? "dbt" : "dnb";
						}
						return string.Empty;
				}
			}
			switch (code)
			{
				case Operator.EqualTo:
					if (symbol)
					{
						return positive ? "eq" : "ne";
					}
					return positive ? "=" : "<>";
				case Operator.LessThan:
					if (symbol)
					{
						return positive ? "lt" : "ge";
					}
					return positive ? "<" : ">=";
				case Operator.GreaterThan:
					if (symbol)
					{
						return positive ? "gt" : "le";
					}
					return positive ? ">" : "<=";
				case Operator.Between:
					if (symbol)
					{
						return positive ? "bt" : "nb";
					}
					return string.Empty;
				case Operator.Containing:
					if (symbol)
					{
						return positive ? "co" : "nc";
					}
					return string.Empty;
				case Operator.StartingWith:
					if (symbol)
					{
						return positive ? "sw" : "ns";
					}
					return string.Empty;
				case Operator.EndingWith:
					if (symbol)
					{
						return positive ? "fw" : "nf";
					}
					return string.Empty;
				case Operator.Like:
					if (symbol)
					{
						return positive ? "lk" : "nl";
					}
					return string.Empty;
				case Operator.Within:
					if (symbol)
					{
						return positive ? "in" : "ni";
					}
					return string.Empty;
				case Operator.UpTo:
					if (symbol)
					{
						return positive ? "ut" : "nu";
					}
					return string.Empty;
				case Operator.Since:
					if (symbol)
					{
						return positive ? "si" : "nx";
					}
					return string.Empty;
				case Operator.True:
					if (symbol)
					{
						return positive ? "t" : "f";
					}
					return string.Empty;
				case Operator.Empty:
					if (symbol)
					{
						return positive ? "em" : "nm";
					}
					return string.Empty;
				case Operator.Null:
					if (symbol)
					{
						return positive ? "n" : "nn";
					}
					return positive ? "empty" : "not empty";
				// Any and XmlFieldExists ignore the Not bit.
				case Operator.Any:
					return symbol ? "any" : "*";
				case Operator.XmlFieldExists:
					return symbol ? "fieldexists" : "*";
				// Unmatched values, including None and groups such as Numeric, give empty, except
				// that a negated symbol gives "not"; Operator.Not alone therefore gives "not".
				default:
					return symbol && !positive ? "not" : string.Empty;
			}
		}

		private static string ToSentenceCase(string text)
		{
			// Empty text is returned unchanged, since text[0] would fail on it.
			if (text.Length > 0)
			{
				return char.ToUpper(text[0]) + text.Substring(1).ToLower();
			}
			return text;
		}

		private static string ToTitleCase(Match m)
		{
			return ToSentenceCase(m.Value);
		}
		/// <summary>
		/// Gives null both for phrases absent from the table and for phrases stored with no
		/// resource string.
		/// </summary>
		private static string Translate(string text)
		{
			return Lexicon[text] as string;
		}

		#endregion
	}

	public enum AdvancedSearchAction
	{
		Apply,
		Save,
		SaveAs
	}

	public delegate void AdvancedSearchHandler(object sender, AdvancedSearchEventArgs e);

	public delegate void CustomCriteriaEventHandler(CustomCriteriaEventArgs e);

	/// <summary>
	/// Values equal those of Operator.EqualTo, LessThan, GreaterThan, Between and Any.
	/// </summary>
	[Flags]
	public enum DateOperator
	{
		EqualTo = 1,
		Before = 2,
		After = 4,
		Between = 8,
		Any = 16384,
	}

	/// <summary>
	/// Flags combine, for example QuoteValues | Abbreviate = 9.
	/// </summary>
	[Flags]
	public enum Format
	{
		Default = 0,
		QuoteValues = 1,
		NoSubject = 2,
		NoPredicate = 4,
		Abbreviate = 8,
		Raw = 16,
	}

	public interface IBacchusIdentityCustomFunctionOperator : DevExpress.Data.Filtering.ICustomFunctionOperator
	{
		OblaVo.CommonInterfaces.IBacchusIdentityProvider IdentityProvider { get; set; }
	}

	public interface ILookupValueHelper
	{
		string FieldName { get; }
		string GetFieldName();
		string GetCalculatedFieldName();
		string GetCalculatedPath(SimpleCondition condition);
		string GetReferenceListFieldName();
		ILookupValues LookupProvider { get; }
	}

	public interface ILookupValues
	{
		string GetFieldCaption(string path);
		System.Collections.IList GetLookupList(string path);
		string GetReferenceTypeName(string path);
		string GetValueCaption(string path, int key);
		string GetCalculatedFieldName();
		string GetCalculatedPath(string path, int itemID);
		OblaVo.Metadata.DataType GetDataType(string path);
		FieldMetadata GetFieldMetadata(string path);
		System.Collections.Generic.IList<ILookupValueHelper> LookupHelpers { get; }
		System.Collections.Generic.Dictionary<int, OblaVo.Utilities.DateTimeRange> GetPeriodValues();
		void RegisterHelper(ILookupValueHelper helper);
	}

	/// <summary>
	/// AndOr is And | Or (3); Nand and Nor add the Not bit 4 to And and Or.
	/// </summary>
	[Flags]
	public enum Junction
	{
		Unknown = 0x00000000,
		And = 0x00000001,
		Or = 0x00000002,
		AndOr = 0x00000003,
		Not = 0x00000004,
		Nand = 0x00000005,
		Nor = 0x00000006,
	}

	/// <summary>
	/// Single operators occupy the low 16 bits; Not is 0x10000 and each negated value ORs it with
	/// its positive form, e.g. NotEqualTo = 0x10001. Values after Match are unions of operators,
	/// for which DoSay gives no word.
	/// </summary>
	[Flags]
	public enum Operator
	{
		None = 0x00000000,
		EqualTo = 0x00000001,
		LessThan = 0x00000002,
		GreaterThan = 0x00000004,
		Between = 0x00000008,
		StartingWith = 0x00000010,
		EndingWith = 0x00000020,
		Containing = 0x00000040,
		Like = 0x00000080,
		Within = 0x00000100,
		UpTo = 0x00000200,
		Since = 0x00000400,
		True = 0x00000800,
		Empty = 0x00001000,
		Null = 0x00002000,
		Any = 0x00004000,
		XmlFieldExists = 0x00008000,
		Not = 0x00010000,
		NotEqualTo = 0x00010001,
		NotLessThan = 0x00010002,
		NotGreaterThan = 0x00010004,
		NotBetween = 0x00010008,
		NotStartingWith = 0x00010010,
		NotEndingWith = 0x00010020,
		NotContaining = 0x00010040,
		NotLike = 0x00010080,
		NotWithin = 0x00010100,
		NotUpTo = 0x00010200,
		NotSince = 0x00010400,
		False = 0x00010800,
		NotEmpty = 0x00011000,
		NotNull = 0x00012000,
		/// <summary>
		/// The negation bit, masked off to reach an operator's positive form.
		/// </summary>
		Match = Not,
		Numeric = EqualTo | LessThan | GreaterThan | Between,
		Text = EqualTo | StartingWith | EndingWith | Containing,
		String = Text,
		Period = Within | UpTo | Since,
		Date = Numeric | Period,
		Hierarchal = EqualTo | Within,
		Logical = True,
		Specific = Numeric | Text | Period | Hierarchal | True,
		Generic = Empty | Null | Any,
		All = Specific | Generic,
		Default = EqualTo | Between | Containing | Within
	}

	/// <summary>
	/// Omitted and Any are both 0, so they compare equal and ToString yields one name for both.
	/// </summary>
	public enum Quantifier
	{
		Omitted = 0,
		Any = 0,
		All = 1,
		Some = 2,
	}

	public enum TextCase
	{
		Default,
		Upper,
		Lower,
		Sentence,
		Title
	}

	public enum Token
	{
		Any = -1,
		Me = -3,
		MyDepartment = -4,
	}
	public delegate void TranslatePathEventHandler(TranslateTargetPathEventArgs e);
}
