/*
 * Builds SQL function-call terms and can also evaluate some of them in process. Each public static
 * factory creates a Function holding an SQL name and its arguments, and may attach a delegate
 * through one of the Does overloads. Write then renders the name followed by the written
 * parameters, and Invoke runs the attached delegate. When the class is first used, the static
 * constructor reflects over the public static methods of this class and of Aggregate. It builds a
 * flat MethodInfos array and a Categories index from them. An instance finds its own factory
 * method in that array by its name and argument count, and reads its category and result kind from
 * that method's attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Alsavia.SQL.Attributes;
using OblaVo.Utilities;

namespace Alsavia.SQL.Elements.Terms
{
	public class Function : ParamsTerm
	{
		/// <summary>
		/// Delegate set by Does and run by Invoke. Factories that never call Does leave it null.
		/// </summary>
		private Delegate Body;
		/// <summary>
		/// Keyed by the method's Category attribute, so entries come out in FunctionCategory order.
		/// Each list keeps registration order, and methods without the attribute are left out.
		/// </summary>
		public static readonly SortedDictionary<FunctionCategory, List<MethodInfo>> Categories = new();
		/// <summary>
		/// Every registered public static method, with or without a category. Earlier registrations
		/// come first, which gives them precedence in the MethodInfo lookup.
		/// </summary>
		static MethodInfo[]? MethodInfos;

		/// <summary>
		/// Registers this class's own factories and the aggregates once, before first use, so the
		/// catalogue lists every category whatever is used first. A derived type that calls
		/// AddMethodInfos appends its methods after these.
		/// </summary>
		static Function()
		{
			AddMethodInfos(typeof(Function));
			// Registering Function before Aggregate puts this class's methods first. If both types
			// declare a method with the same name and parameter count, the lookup resolves to this
			// class's method.
			AddMethodInfos(typeof(Aggregate));
		}

		// -- CONSTRUCTOR --

		protected Function(string name, params object[] parameters) : base(name, parameters) { }

		/// <summary>
		/// Every Does overload stores the lambda as Body and returns this so a factory can chain
		/// the call. The overload picked fixes the lambda's parameter types, and the arguments
		/// later passed to Invoke must match those types.
		/// </summary>
		private Function Does(Func<Datepart, int, DateTime, DateTime> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<Datepart, DateTime, int> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<DateTime> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<DateTime, int> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<double> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<double, double> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<double, double, double> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<double, int, double> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<double, int, int, double> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<double, string> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<int, double> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<int, string> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<string, int> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<string, int, int, string> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<string, int, int, string, string> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<string, int, string> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<string, long, string> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<string, string> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<string, string, int, long> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<string, string, long> body)
		{
			Body = body;
			return this;
		}
		private Function Does(Func<string, string, string, string> body)
		{
			Body = body;
			return this;
		}
		public FunctionCategory Category => MethodInfo is MethodInfo methodInfo ? GetCategory(methodInfo) : FunctionCategory.Unknown;
		/// <summary>
		/// Comes from the factory's Result attribute. Factories without one, such as Left or
		/// ObjectID, report DataKind.Unknown, as does any name that matches no factory.
		/// </summary>
		public override DataKind DataKind => MethodInfo is MethodInfo methodInfo ? GetDataKind(methodInfo) : DataKind.Unknown;
		/// <summary>
		/// Finds the factory method that produced this instance. The name and the parameter count
		/// must both match, so DbId() and DbId(x) resolve to different overloads; the first match
		/// in MethodInfos wins.
		/// </summary>
		private MethodInfo? MethodInfo
		{
			get
			{
				// Strips '@' and '_' before a case-insensitive compare. "@@PROCID" becomes
				// "PROCID", which matches ProcID, and "fn_listextendedproperty" becomes
				// "fnlistextendedproperty", which matches FnListExtendedProperty. An empty name,
				// as List uses, matches no method.
				var name = Name.Replace("@", string.Empty).Replace("_", string.Empty);

				foreach (var methodInfo in MethodInfos)
				{
					if (string.Compare(methodInfo.Name, name, true) == 0
						&& methodInfo.GetParameters().Length == Parameters.Length)
					{
						return methodInfo;
					}
				}
				return null;
			}
		}
		public string Name => Template;

		/// <summary>
		/// Can be called again by a derived type to add its own methods. Calling it twice with the
		/// same type adds duplicate entries to both MethodInfos and the category lists.
		/// </summary>
		protected static void AddMethodInfos(Type type)
		{
			var oldMethodInfos = MethodInfos;
			// Without FlattenHierarchy this returns only public static methods declared on the
			// type itself. Non-factory methods such as GetSig are included too, but they carry no
			// Category and so stay out of Categories.
			var newMethodInfos = type.GetMethods(BindingFlags.Static | BindingFlags.Public);
			var oldLength = oldMethodInfos != null ? oldMethodInfos.Length : 0;
			var newLength = newMethodInfos.Length;
			// Arrays cannot grow, so a larger array is allocated. The old entries are copied in
			// first and the new ones after them, which keeps earlier registrations ahead in lookup
			// order.
			MethodInfos = new MethodInfo[oldLength + newLength];
			if (oldMethodInfos != null) oldMethodInfos.CopyTo(MethodInfos, 0);
			newMethodInfos.CopyTo(MethodInfos, oldLength);

			// Only the newly added methods are indexed, so categories registered by earlier calls
			// are not listed twice.
			foreach (var methodInfo in newMethodInfos)
			{
				var category = GetCategory(methodInfo);
				if (category != FunctionCategory.Unknown)
				{
					if (!Categories.ContainsKey(category))
					{
						Categories.Add(category, new List<MethodInfo>());
					}
					Categories[category].Add(methodInfo);
				}
			}
		}
		/// <summary>
		/// Reads only attributes declared directly on the member (inherit is false). If several are
		/// present, the first one returned wins.
		/// </summary>
		private static FunctionCategory GetCategory(ICustomAttributeProvider methodInfo)
		{
			var categories = methodInfo.GetCustomAttributes(typeof(CategoryAttribute), false);
			if (categories.Length > 0)
			{
				return ((CategoryAttribute)categories[0]).Category;
			}
			return FunctionCategory.Unknown;
		}
		private static DataKind GetDataKind(ICustomAttributeProvider methodInfo)
		{
			var results = methodInfo.GetCustomAttributes(typeof(ResultAttribute), false);
			if (results.Length > 0)
			{
				return ((ResultAttribute)results[0]).DataKind;
			}
			return DataKind.Unknown;
		}
		/// <summary>
		/// Formats a method for display. With both flags, DateAdd gives "DateAdd (Datepart
		/// datepart, Term number, Term date)". With names only it gives "DateAdd (datepart, number,
		/// date)". With neither flag it gives just "DateAdd". A method with no parameters and
		/// either flag gives "Pi ()".
		/// </summary>
		public static string GetSig(MethodInfo methodInfo, SigFlags flags)
		{
			var sb = new StringBuilder();
			sb.Append(methodInfo.Name);
			var types = (flags & SigFlags.ParamTypes) != 0;
			var names = (flags & SigFlags.ParamNames) != 0;
			if (names || types)
			{
				sb.Append(" (");
				var i = 0;
				var paramInfos = methodInfo.GetParameters();
				foreach (var paramInfo in paramInfos)
				{
					// Writes the separator before every parameter except the first, so no comma
					// trails the list.
					if (i++ > 0) { sb.Append(", "); }
					if (types)
					{
						sb.Append(paramInfo.ParameterType.Name);
						if (names)
						{
							sb.Append(' ');
						}
					}
					if (names)
					{
						sb.Append(paramInfo.Name);
					}
				}
				sb.Append(')');
			}
			return sb.ToString();
		}
		/// <summary>
		/// DynamicInvoke needs the argument count and types to fit the stored delegate. A wrong
		/// count or type, a null Body, or an exception inside the body all end in a null result.
		/// For example, Left's body invoked with ("abc", 5) returns "abc", while a factory without
		/// Does always yields null.
		/// </summary>
		public object? Invoke(params object[] args)
		{
			try
			{
				return Body.DynamicInvoke(args);
			}
			catch
			{
				return null;
			}
		}
		protected override SqlBuilder Write(SqlBuilder s)
		{
			// For List the name is empty, so only the wrapped parameter list is written.
			return WriteParameters(s.Add(Name).Begin()).End();
		}
		/// <summary>
		/// Writes each parameter in order with ", " between them. With no parameters, lastIndex is
		/// -1 and nothing is written between Begin and End.
		/// </summary>
		protected virtual SqlBuilder WriteParameters(SqlBuilder s)
		{
			var lastIndex = Parameters.Length - 1;
			for (var i = 0; i <= lastIndex; i++)
			{
				var parameter = Parameters[i];
				if (parameter is Element subelement)
				{
					// Query arguments are passed true for Begin and End, so the builder can set a
					// nested query on its own lines; other elements are written inline.
					var line = subelement is Query;
					subelement.WriteSQL(s.Begin(line)).End(line);
				}
				else
				{
					// Values that are not elements, such as Datepart or property enums, are
					// written through ToString. For an enum that is the member name: Datepart.year
					// is written unquoted as "year", the bare keyword form SQL Server expects, and
					// a property name such as IsUserTable is written as the string 'IsUserTable'.
					s.Add(parameter is Enum && !(parameter is Datepart) ? "'" + parameter + "'" : parameter.ToString());
				}
				if (i < lastIndex)
				{
					s.Add(", ");
				}
			}
			return s;
		}


		// -- SQL FUNCTIONS ------

		[Category(FunctionCategory.DateTime)]
		[Result(DataKind.DateTime)]
		public static Function DateAdd(Datepart datepart, Term number, Term date)
			=> new Function("DATEADD", datepart, number, date)
				.Does((Datepart datePart, int n, DateTime d) =>
				{
					// A quarter is applied as three months and a week as seven days. Dateparts the
					// switch does not list, such as dayofyear or weekday, return the date
					// unchanged. AddMonths clamps the day, so adding one month to day 31 lands on
					// day 30 of a 30-day month.
					switch (datePart)
					{
						case Datepart.year: return d.AddYears(n);
						case Datepart.quarter: return d.AddMonths(3 * n);
						case Datepart.month: return d.AddMonths(n);
						case Datepart.day: return d.AddDays(n);
						case Datepart.week: return d.AddDays(7 * n);
						case Datepart.hour: return d.AddHours(n);
						case Datepart.minute: return d.AddMinutes(n);
						case Datepart.second: return d.AddSeconds(n);
						case Datepart.millisecond: return d.AddMilliseconds(n);
						default: return d;
					}
				});

		/// <summary>
		/// No Does call follows, so this term can only be written as SQL; Invoke on it returns
		/// null. The same holds for every factory below that lacks Does.
		/// </summary>
		[Category(FunctionCategory.DateTime)]
		[Result(DataKind.Int)]
		public static Function DateDiff(Datepart datepart, Term startdate, Term enddate)
			=> new Function("DATEDIFF", datepart, startdate, enddate);

		[Category(FunctionCategory.DateTime)]
		[Result(DataKind.String)]
		public static Function DateName(Datepart datepart, Term date)
			=> new Function("DATENAME", datepart, date);

		[Category(FunctionCategory.DateTime)]
		[Result(DataKind.Int)]
		public static Function DatePart(Datepart datepart, Term date)
			=> new Function("DATEPART", datepart, date)
				.Does((Datepart datePart, DateTime d) =>
				{
					// Reference point for the dayofyear and week cases.
					var january1 = new DateTime(d.Year, 1, 1);
					switch (datePart)
					{
						case Datepart.year: return d.Year;
						// Integer division maps months 1 to 3 to quarter 1, month 4 to quarter 2,
						// and month 12 to 14 / 3 = 4.
						case Datepart.quarter: return (d.Month + 2) / 3;
						case Datepart.month: return d.Month;
						// .Days counts whole days only, so the time of day is dropped. Day 1 of
						// the year gives 1 + 0 = 1.
						case Datepart.dayofyear: return 1 + (d - january1).Days;
						case Datepart.day: return d.Day;
						// Adding the weekday of the year's first day makes weeks start on Sunday.
						// If day 1 is a Saturday (6), day 1 gives 1 + (0 + 6) / 7 = 1 and day 2, a
						// Sunday, gives 1 + (1 + 6) / 7 = 2.
						case Datepart.week: return 1 + ((d - january1).Days + (int)january1.DayOfWeek) / 7;
						// .NET numbers Sunday as 0, so one is added to run 1–7 from Sunday, as the
						// server does by default.
						case Datepart.weekday: return (int)d.DayOfWeek + 1;
						case Datepart.hour: return d.Hour;
						case Datepart.minute: return d.Minute;
						case Datepart.second: return d.Second;
						case Datepart.millisecond: return d.Millisecond;
						// -1 marks a datepart this switch does not handle.
						default: return -1;
					}
				});

		[Category(FunctionCategory.DateTime)]
		[Result(DataKind.Int)]
		public static Function Day(Term date)
			=> new Function("DAY", date)
				.Does((DateTime d) => d.Day);

		/// <summary>
		/// The clock is read each time the delegate runs, not when the term is built.
		/// </summary>
		[Category(FunctionCategory.DateTime)]
		[Result(DataKind.DateTime)]
		public static Function GetDate()
			=> new Function("GETDATE")
				.Does(() => DateTime.Now);

		[Category(FunctionCategory.DateTime)]
		[Result(DataKind.DateTime)]
		public static Function GetUtcDate()
			=> new Function("GETUTCDATE")
				.Does(() => DateTime.UtcNow);

		[Category(FunctionCategory.DateTime)]
		[Result(DataKind.Int)]
		public static Function Month(Term date)
			=> new Function("MONTH", date)
				.Does((DateTime d) => d.Month);

		[Category(FunctionCategory.DateTime)]
		[Result(DataKind.Int)]
		public static Function Year(Term date)
			=> new Function("YEAR", date)
				.Does((DateTime d) => d.Year);

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Abs(Term numeric_expression)
			=> new Function("ABS", numeric_expression)
				.Does((double x) => Math.Abs(x));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Acos(Term float_expression)
			=> new Function("ACOS", float_expression)
				.Does((double x) => Math.Acos(x));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Asin(Term float_expression)
			=> new Function("ASIN", float_expression)
				.Does((double x) => Math.Asin(x));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Atan(Term float_expression)
			=> new Function("ATAN", float_expression)
				.Does((double x) => Math.Atan(x));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Atn2(Term float_expression1, Term float_expression2)
			=> new Function("ATN2", float_expression1, float_expression2)
				.Does((double x, double y) => Math.Atan2(x, y));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Ceiling(Term numeric_expression)
			=> new Function("CEILING", numeric_expression)
				.Does((double x) => Math.Ceiling(x));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Cos(Term float_expression)
			=> new Function("COS", float_expression)
				.Does((double x) => Math.Cos(x));

		/// <summary>
		/// Double arithmetic gives infinity rather than an exception when tan(x) is 0, so Cot(0)
		/// returns positive infinity.
		/// </summary>
		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Cot(Term float_expression)
			=> new Function("COT", float_expression)
				.Does((double x) => 1 / Math.Tan(x));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Degrees(Term numeric_expression)
			=> new Function("DEGREES", numeric_expression)
				.Does((double x) => x * 180 / Math.PI);

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Exp(Term float_expression)
			=> new Function("EXP", float_expression)
				.Does((double x) => Math.Exp(x));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Floor(Term numeric_expression)
			=> new Function("FLOOR", numeric_expression)
				.Does((double x) => Math.Floor(x));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Log(Term float_expression)
			=> new Function("LOG", float_expression)
				.Does((double x) => Math.Log(x));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Log10(Term float_expression)
			=> new Function("LOG10", float_expression)
				.Does((double x) => Math.Log10(x));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Pi()
			=> new Function("PI")
				.Does(() => Math.PI);

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Power(Term numeric_expression, Term power)
			=> new Function("POWER", numeric_expression, power)
				.Does((double x, double y) => Math.Pow(x, y));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Radians(Term numeric_expression)
			=> new Function("RADIANS", numeric_expression)
				.Does((double x) => x * Math.PI / 180);

		/// <summary>
		/// A new unseeded Random is created on every call.
		/// </summary>
		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Rand()
			=> new Function("RAND")
				.Does(() => new Random().NextDouble());

		/// <summary>
		/// Seeds a new Random and takes its first value, so the same seed gives the same number
		/// every time.
		/// </summary>
		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Rand(Term seed)
			=> new Function("RAND", seed)
				.Does((int x) => new Random(x).NextDouble());

		/// <summary>
		/// AwayFromZero rounds 2.5 to 3 and -2.5 to -3 at length 0. Math.Round accepts only 0 to 15
		/// digits, so a negative length throws and Invoke returns null.
		/// </summary>
		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Round(Term numeric_expression, Term length)
			=> new Function("ROUND", numeric_expression, length)
				.Does((double x, int y) => Math.Round(x, y, MidpointRounding.AwayFromZero));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Round(Term numeric_expression, Term length, Term function)
			=> new Function("ROUND", numeric_expression, length, function)
				.Does((double x, int y, int z) => Math.Round(x, y, MidpointRounding.AwayFromZero));

		/// <summary>
		/// Math.Sign returns an int, which is widened to double; a NaN input throws
		/// ArithmeticException, so Invoke returns null.
		/// </summary>
		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Sign(Term numeric_expression)
			=> new Function("SIGN", numeric_expression)
				.Does((double x) => Math.Sign(x));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Sin(Term float_expression)
			=> new Function("SIN", float_expression)
				.Does((double x) => Math.Sin(x));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Sqrt(Term float_expression)
			=> new Function("SQRT", float_expression)
				.Does((double x) => Math.Sqrt(x));

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Square(Term float_expression)
			=> new Function("SQUARE", float_expression)
				.Does((double x) => x * x);

		[Category(FunctionCategory.Mathematical)]
		[Result(DataKind.Float)]
		public static Function Tan(Term float_expression)
			=> new Function("TAN", float_expression)
				.Does((double x) => Math.Tan(x));

		/// <summary>
		/// Metadata factories carry no Result attribute and no body. They only render SQL and
		/// report DataKind.Unknown.
		/// </summary>
		[Category(FunctionCategory.Metadata)]
		public static Function ColLength(Term table, Term column) => new Function("COL_LENGTH", table, column);

		[Category(FunctionCategory.Metadata)]
		public static Function ColName(Term table_id, Term column_id) => new Function("COL_NAME", table_id, column_id);

		/// <summary>
		/// The ColumnProperty enum is written by WriteParameters as its member name in quotes.
		/// </summary>
		[Category(FunctionCategory.Metadata)]
		public static Function ColumnProperty(Term id, Term column, ColumnProperty property) => new Function("COLUMNPROPERTY", id, column, property);

		[Category(FunctionCategory.Metadata)]
		public static Function DatabaseProperty(Term database, DatabaseProperty property) => new Function("DATABASEPROPERTY", database, property);

		[Category(FunctionCategory.Metadata)]
		public static Function DatabasePropertyEx(Term database, DatabasePropertyEx property) => new Function("DATABASEPROPERTYEX", database, property);

		[Category(FunctionCategory.Metadata)]
		public static Function DbId() => new Function("DB_ID");

		[Category(FunctionCategory.Metadata)]
		public static Function DbId(Term database_name) => new Function("DB_ID", database_name);

		[Category(FunctionCategory.Metadata)]
		public static Function DbName() => new Function("DB_NAME");

		[Category(FunctionCategory.Metadata)]
		public static Function DbName(Term database_id) => new Function("DB_NAME", database_id);

		[Category(FunctionCategory.Metadata)]
		public static Function FileID(Term file_name) => new Function("FILE_ID", file_name);

		[Category(FunctionCategory.Metadata)]
		public static Function FileIdEx(Term file_name) => new Function("FILE_IDEX", file_name);

		[Category(FunctionCategory.Metadata)]
		public static Function FileGroupID(Term filegroup_name) => new Function("FILEGROUP_ID", filegroup_name);

		[Category(FunctionCategory.Metadata)]
		public static Function FileGroupName(Term filegroup_id) => new Function("FILEGROUP_NAME", filegroup_id);

		[Category(FunctionCategory.Metadata)]
		public static Function FileGroupProperty(Term filegroup_name, FileGroupProperty property) => new Function("FILEGROUPPROPERTY", filegroup_name, property);

		[Category(FunctionCategory.Metadata)]
		public static Function FileName(Term file_id) => new Function("FILE_NAME", file_id);

		[Category(FunctionCategory.Metadata)]
		public static Function FileProperty(Term file_name, FileProperty property) => new Function("FILEPROPERTY", file_name, property);

		[Category(FunctionCategory.Metadata)]
		public static Function FnListExtendedProperty(Term property_name, Term level0_object_type, Term level0_object_name, Term level1_object_type, Term level1_object_name, Term level2_object_type, Term level2_object_name)
			=> new Function("fn_listextendedproperty", property_name, level0_object_type, level0_object_name, level1_object_type, level1_object_name, level2_object_type, level2_object_name);

		[Category(FunctionCategory.Metadata)]
		public static Function FullTextCatalogProperty(Term catalog_name, FullTextCatalogProperty property) => new Function("FULLTEXTCATALOGPROPERTY", catalog_name, property);

		[Category(FunctionCategory.Metadata)]
		public static Function FullTextServiceProperty(FullTextServiceProperty property) => new Function("FULLTEXTSERVICEPROPERTY", property);

		[Category(FunctionCategory.Metadata)]
		public static Function IndexCol(Term table_or_view_name, Term index_id, Term key_id) => new Function("INDEX_COL", table_or_view_name, index_id, key_id);

		[Category(FunctionCategory.Metadata)]
		public static Function IndexKeyProperty(Term object_ID, Term index_ID, Term key_ID, IndexKeyProperty property) => new Function("INDEXKEY_PROPERTY", object_ID, index_ID, key_ID, property);

		[Category(FunctionCategory.Metadata)]
		public static Function IndexProperty(Term object_ID, Term index_or_statistics_name, IndexProperty property) => new Function("INDEXPROPERTY", object_ID, index_or_statistics_name, property);

		[Category(FunctionCategory.Metadata)]
		public static Function ObjectID(Term object_name) => new Function("OBJECT_ID", object_name);

		[Category(FunctionCategory.Metadata)]
		public static Function ObjectID(Term object_name, Term object_type) => new Function("OBJECT_ID", object_name, object_type);

		[Category(FunctionCategory.Metadata)]
		public static Function ObjectName(Term object_id) => new Function("OBJECT_NAME", object_id);

		[Category(FunctionCategory.Metadata)]
		public static Function ObjectProperty(Term id, ObjectProperty property) => new Function("OBJECTPROPERTY", id, property);

		[Category(FunctionCategory.Metadata)]
		public static Function ObjectPropertyEx(Term id, ObjectPropertyEx property) => new Function("OBJECTPROPERTYEX", id, property);

		/// <summary>
		/// The '@' prefix is written as part of the name, and the MethodInfo lookup strips it to
		/// find this factory.
		/// </summary>
		[Category(FunctionCategory.Metadata)]
		public static Function ProcID() => new Function("@@PROCID");

		[Category(FunctionCategory.Metadata)]
		public static Function SqlVariantProperty(Term expression, SqlVariantProperty property) => new Function("SQL_VARIANT_PROPERTY", expression, property);

		[Category(FunctionCategory.Metadata)]
		public static Function TypeID(Term type_name) => new Function("TYPE_ID", type_name);

		[Category(FunctionCategory.Metadata)]
		public static Function TypeName(Term type_id) => new Function("TYPE_NAME", type_id);

		[Category(FunctionCategory.Metadata)]
		public static Function TypeProperty(Term type, TypeProperty property) => new Function("TYPEPROPERTY", type, property);

		/// <summary>
		/// The object initializer sets Parameters after the base constructor has run with no
		/// arguments. The name is empty, so only the parameter list is written.
		/// </summary>
		[Category(FunctionCategory.Miscellaneous)]
		public static Function List(params object[] parameters) => new Function(string.Empty) { Parameters = parameters };

		/// <summary>
		/// Each number is wrapped in a Constant, so WriteParameters writes it as an element rather
		/// than through ToString.
		/// </summary>
		[Category(FunctionCategory.Miscellaneous)]
		public static Function List(int[] parameters) => new Function(string.Empty) { Parameters = parameters.Select(x => (object)new Constant(x)).ToArray() };

		[Category(FunctionCategory.Miscellaneous)]
		public static Function List(long[] parameters) => new Function(string.Empty) { Parameters = parameters.Select(x => (object)new Constant(x)).ToArray() };

		[Category(FunctionCategory.String)]
		[Result(DataKind.Int)]
		public static Function Ascii(Term character_expression)
			=> new Function("ASCII", character_expression)
				.Does((string s) => char.ConvertToUtf32(s, 0));

		[Category(FunctionCategory.String)]
		[Result(DataKind.String)]
		public static Function Char(Term integer_expression)
			=> new Function("CHAR", integer_expression)
				.Does((int x) => char.ConvertFromUtf32(x));

		[Category(FunctionCategory.String)]
		public static Function CharIndex(Term expression1, Term expression2)
			=> new Function("CHARINDEX", expression1, expression2)
				.Does((string s, string t) => t.IndexOf(s) + 1);

		[Category(FunctionCategory.String)]
		public static Function CharIndex(Term expression1, Term expression2, Term start_location)
			=> new Function("CHARINDEX", expression1, expression2, start_location)
				.Does((string s, string t, int n) => t.IndexOf(s, n - 1) + 1);

		[Category(FunctionCategory.String)]
		[Result(DataKind.Bool)]
		public static Function Contains(Term column, Term value)
			=> new Function("CONTAINS", column, value);

		[Category(FunctionCategory.String)]
		public static Function Difference(Term character_expression1, Term character_expression2)
			=> new Function("DIFFERENCE", character_expression1, character_expression2);

		[Category(FunctionCategory.String)]
		[Result(DataKind.Bool)]
		public static Function Freetext(Term column, Term value)
			=> new Function("FREETEXT", column, value);

		[Category(FunctionCategory.String)]
		public static Function Left(Term character_expression, Term integer_expression)
			=> new Function("LEFT", character_expression, integer_expression)
				.Does((string s, int n) => s.Substring(0, Math.Min(n, s.Length)));

		[Category(FunctionCategory.String)]
		public static Function Lower(Term character_expression)
			=> new Function("LOWER", character_expression)
				.Does((string s) => s.ToLowerInvariant());

		[Category(FunctionCategory.String)]
		public static Function LTrim(Term character_expression)
			=> new Function("LTRIM", character_expression)
				.Does((string s) => s.TrimStart());

		[Category(FunctionCategory.String)]
		public static Function NChar(Term integer_expression)
			=> new Function("NCHAR", integer_expression)
				.Does((int n) => char.ConvertFromUtf32(n));

		[Category(FunctionCategory.String)]
		public static Function PatIndex(Term pattern, Term expression) => new Function("PATINDEX", pattern, expression);

		[Category(FunctionCategory.String)]
		public static Function QuoteName(Term character_string) => new Function("QUOTENAME", character_string);

		[Category(FunctionCategory.String)]
		public static Function QuoteName(Term character_string, Term quote_character) => new Function("QUOTENAME", character_string, quote_character);

		[Category(FunctionCategory.String)]
		public static Function Replace(Term string_expression1, Term string_expression2, Term string_expression3)
			=> new Function("REPLACE", string_expression1, string_expression2, string_expression3)
				.Does((string s, string t, string u) => s.Replace(t, u));

		[Category(FunctionCategory.String)]
		public static Function Replicate(Term character_expression, Term integer_expression)
			=> new Function("REPLICATE", character_expression, integer_expression)
				.Does((string s, long n) =>
				{
					var builder = new StringBuilder();
					for (long i = 0; i < n; ++i) { builder.Append(s); }
					return builder.ToString();
				});
		[Category(FunctionCategory.String)]
		public static Function Reverse(Term character_expression) => new Function("REVERSE", character_expression);

		[Category(FunctionCategory.String)]
		public static Function Right(Term character_expression, Term integer_expression)
			=> new Function("RIGHT", character_expression, integer_expression)
				.Does((string s, int n) => s.Substring(s.Length - Math.Min(n, s.Length)));

		[Category(FunctionCategory.String)]
		public static Function RTrim(Term character_expression)
			=> new Function("RTRIM", character_expression)
				.Does((string s) => s.TrimEnd());

		[Category(FunctionCategory.String)]
		public static Function Soundex(Term character_expression) => new Function("SOUNDEX", character_expression);

		[Category(FunctionCategory.String)]
		public static Function Space(Term integer_expression)
			=> new Function("SPACE", integer_expression)
				.Does((int n) => new string(' ', n));

		[Category(FunctionCategory.String)]
		public static Function Str(Term float_expression)
			=> new Function("STR", float_expression)
				.Does((double x) => x.ToString());

		[Category(FunctionCategory.String)]
		public static Function Str(Term float_expression, Term length)
			=> new Function("STR", float_expression, length)
				.Does((double x) => x.ToString());

		[Category(FunctionCategory.String)]
		public static Function Str(Term float_expression, Term length, Term decimals)
			=> new Function("STR", float_expression, length, decimals)
				.Does((double x) => x.ToString());

		[Category(FunctionCategory.String)]
		public static Function Stuff(Term character_expression1, Term start, Term length, Term character_expression2)
			=> new Function("STUFF", character_expression1, start, length, character_expression2)
				.Does((string s, int i, int j, string t) => $"{s.Substring(0, i - 1)}{t}{s.Substring(i - 1 + j)}");

		[Category(FunctionCategory.String)]
		public static Function Substring(Term expression, Term start, Term length)
			=> new Function("SUBSTRING", expression, start, length)
				.Does((string s, int i, int j) => s.Substring(i - 1, j));

		[Category(FunctionCategory.String)]
		public static Function Unicode(Term ncharacter_expression)
			=> new Function("UNICODE", ncharacter_expression)
				.Does((string s) => char.ConvertToUtf32(s, 0));

		[Category(FunctionCategory.String)]
		public static Function Upper(Term character_expression)
			=> new Function("UPPER", character_expression)
				.Does((string s) => s.ToUpperInvariant());

		/// <summary>
		/// Despite the lowercase SQL name, the case-insensitive lookup still finds this factory.
		/// The two overloads are told apart by their parameter counts of 2 and 3.
		/// </summary>
		[Category(FunctionCategory.XML)]
		[Result(DataKind.String)]
		public static Function XmlSchemaNamespace(Term Relational_schema, Term XML_schema_collection_name) => new Function("xml_schema_namespace", Relational_schema, XML_schema_collection_name);

		[Category(FunctionCategory.XML)]
		[Result(DataKind.String)]
		public static Function XmlSchemaNamespace(Term Relational_schema, Term XML_schema_collection_name, Term Namespace) => new Function("xml_schema_namespace", Relational_schema, XML_schema_collection_name, Namespace);
	}
}
