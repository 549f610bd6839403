/*
 * Builds SQL aggregate calls such as SUM or COUNT over one term, optionally with DISTINCT. The
 * aggregate's enum name becomes the function name given to the Function base, and the term becomes
 * its only parameter. Each static factory comes in a pair: the one-argument form passes
 * Selectivity.ALL to the two-argument form, which constructs the Aggregate. Selectivity only
 * changes output when DISTINCT is written ahead of the parameters.
 */
namespace Alsavia.SQL.Elements.Terms {

	using Alsavia.SQL.Attributes;
	using Alsavia.SQL.Elements.Clauses;

	using OblaVo.Utilities;

	public class Aggregate : Function {

		public Aggregate(AggregateFunction aggregateFunction, Term term)
			: this(aggregateFunction, term, Selectivity.ALL) {
		}

		/// <summary>
		/// The enum value's name is the SQL function name handed to the base, so an enum name such
		/// as CHECKSUM_AGG is written exactly as spelled.
		/// </summary>
		public Aggregate(AggregateFunction aggregateFunction, Term term, Selectivity selectivity)
			: base(aggregateFunction.ToString(), term) {

			this.AggregateFunction = aggregateFunction;
			this.Selectivity = selectivity;
		}

		public AggregateFunction AggregateFunction { get; private set; }

		/// <summary>
		/// COUNT reports Int32 whatever its argument; every other function reports its argument's
		/// DataKind. For example, AVG over an Int32 column reports Int32 here, whatever its Result
		/// attribute says.
		/// </summary>
		public override DataKind DataKind {
			get {
				return this.AggregateFunction == AggregateFunction.COUNT
					? DataKind.Int32
					: this.Term.DataKind;
			}
		}

		public Selectivity Selectivity { get; private set; }

		/// <summary>
		/// Casts the first base parameter back to Term; if that parameter is not a Term, the cast
		/// throws InvalidCastException.
		/// </summary>
		public Term Term {
			get {
				return (Term)this.Parameters[0];
			}
		}

		/// <summary>
		/// DISTINCT goes in before the base writes the parameters, so it lands ahead of the term;
		/// ALL writes nothing, leaving plain SQL, whose default is ALL.
		/// </summary>
		protected override SqlBuilder WriteParameters(SqlBuilder s) {
			if (this.Selectivity == Selectivity.DISTINCT) {
				s.Add("DISTINCT ");
			}
			return base.WriteParameters(s);
		}

		/// <summary>
		/// The attributes on each factory record a result kind and the Aggregate category alongside
		/// the method; they do not affect the object built.
		/// </summary>
		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Avg(Term term) {
			return Avg(term, Selectivity.ALL);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Avg(Term term, Selectivity selectivity) {
			return new Aggregate(AggregateFunction.AVG, term, selectivity);
		}

		[Result(DataKind.Int32)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate ChecksumAgg(Term term) {
			return ChecksumAgg(term, Selectivity.ALL);
		}

		[Result(DataKind.Int32)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate ChecksumAgg(Term term, Selectivity selectivity) {
			return new Aggregate(AggregateFunction.CHECKSUM_AGG, term, selectivity);
		}

		[Result(DataKind.Int32)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Count(Term term) {
			return Count(term, Selectivity.ALL);
		}

		[Result(DataKind.Int32)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Count(Term term, Selectivity selectivity) {
			return new Aggregate(AggregateFunction.COUNT, term, selectivity);
		}

		[Result(DataKind.Int32)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate CountBig(Term term) {
			return CountBig(term, Selectivity.ALL);
		}

		[Result(DataKind.Int32)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate CountBig(Term term, Selectivity selectivity) {
			return new Aggregate(AggregateFunction.COUNT_BIG, term, selectivity);
		}

		/// <summary>
		/// This factory passes no selectivity, so the two-argument constructor applies ALL.
		/// </summary>
		public static Aggregate Grouping(Term term) {
			return new Aggregate(AggregateFunction.GROUPING, term);
		}

		/// <summary>
		/// Returns the same aggregate as Grouping(term), with ALL selectivity, whatever selectivity
		/// is passed.
		/// </summary>
		public static Aggregate Grouping(Term term, Selectivity selectivity) {
			return Grouping(term);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Max(Term term) {
			return Max(term, Selectivity.ALL);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Max(Term term, Selectivity selectivity) {
			return new Aggregate(AggregateFunction.MAX, term, selectivity);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Min(Term term) {
			return Min(term, Selectivity.ALL);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Min(Term term, Selectivity selectivity) {
			return new Aggregate(AggregateFunction.MIN, term, selectivity);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Sum(Term term) {
			return Sum(term, Selectivity.ALL);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Sum(Term term, Selectivity selectivity) {
			return new Aggregate(AggregateFunction.SUM, term, selectivity);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Stdev(Term term) {
			return Stdev(term, Selectivity.ALL);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Stdev(Term term, Selectivity selectivity) {
			return new Aggregate(AggregateFunction.STDEV, term, selectivity);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Stdevp(Term term) {
			return Stdevp(term, Selectivity.ALL);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Stdevp(Term term, Selectivity selectivity) {
			return new Aggregate(AggregateFunction.STDEVP, term, selectivity);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Var(Term term) {
			return Var(term, Selectivity.ALL);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Var(Term term, Selectivity selectivity) {
			return new Aggregate(AggregateFunction.VAR, term, selectivity);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Varp(Term term) {
			return Varp(term, Selectivity.ALL);
		}

		[Result(DataKind.Double)]
		[Category(FunctionCategory.Aggregate)]
		public static Aggregate Varp(Term term, Selectivity selectivity) {
			return new Aggregate(AggregateFunction.VARP, term, selectivity);
		}
	}
}
