using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using OblaVo.Utilities;

namespace Alsavia.SQL.Elements.Terms
{
    /// <summary>
    /// An operator applied to its operands: one for a prefix or postfix operator, three for
    /// BETWEEN, and two or more for the others, which are folded left to right.
    /// </summary>
    public class Expression : Term
    {
        public Expression(Term left, Operator op, Term right)
            : this(op, left, right)
        {
        }

        public Expression(Operator op, params Term[] operands)
        {
            Operator = op;
            Terms = new List<Term>(operands);
        }

        /// <summary>
        /// Gets the number of operands.
        /// </summary>
        public int Count
        {
            get { return Terms.Count; }
        }

        /// <summary>
        /// Gets the operand with the specified index.
        /// </summary>
        public Term this[int index]
        {
            get { return Terms[index]; }
        }

        /// <summary>
        /// Comparisons and logical operators give a truth value, the others the kind of their
        /// first operand.
        /// </summary>
        public override DataKind DataKind
        {
            get { return Operator.IsBoolean() ? DataKind.Boolean : this[0].DataKind; }
        }

        /// <summary>
        /// A negatable operator turns into its counterpart, and NOT of a term gives the term back.
        /// </summary>
        public override Term Negation
        {
            get
            {
                if (Operator.HasNegation())
                    return new Expression(Operator.Negation(), Terms.ToArray());
                return Operator == Operator.Not ? this[0] : base.Negation;
            }
        }

        /// <summary>
        /// A period operator with a Period operand becomes comparisons with the bounds of the
        /// period's range, taken from now and the builder's PeriodRanges. A midnight end stands
        /// for the whole end day. Any other WITHIN is normed by the builder's NormWithin.
        /// </summary>
        protected internal override Term Norm
        {
            get
            {
                QueryBuilder queryBuilder = QueryBuilder;
                Constant constant = Count == 2 ? this[1] as Constant : null;
                if (!Operator.IsPeriod() || constant == null || !(constant.Value is Period))
                    return Operator == Operator.Within && queryBuilder != null ? queryBuilder.NormWithin(this) : this;
                DateTimeRange range = ((Period)constant.Value).GetDateRange(DateTime.Now, queryBuilder == null ? null : queryBuilder.PeriodRanges);
                Term lower = this[0] >= range.Start;
                Term upper = range.End.TimeOfDay == TimeSpan.Zero ? this[0] < range.End.AddDays(1) : this[0] <= range.End;
                Term norm = Operator.Base() == Operator.UpTo ? upper : Operator.Base() == Operator.Since ? lower : lower & upper;
                return Operator.IsNegation() ? norm.Negation : norm;
            }
        }

        /// <summary>
        /// True for UNION, UNION ALL, INTERSECT and EXCEPT.
        /// </summary>
        private bool JoinsQueries
        {
            get { return Operator.Base() == Operator.Union || Operator.Base() == Operator.UnionAll; }
        }

        public Operator Operator { get; private set; }

        public override QueryBuilder QueryBuilder
        {
            get
            {
                // The builder of the first operand that has one; null if none.
                foreach (Term term in Terms)
                {
                    QueryBuilder queryBuilder = term.QueryBuilder;
                    if (queryBuilder != null)
                        return queryBuilder;
                }
                return null;
            }
        }

        public List<Term> Terms { get; private set; }

        protected internal override void GetWithItems(List<WithItem> withItems)
        {
            foreach (Term term in Terms)
                term.GetWithItems(withItems);
        }

        /// <summary>
        /// Writes an operand of the expression. A subquery is put in brackets, except around a
        /// UNION operator. So is an inner expression that binds more loosely than the operator, or
        /// as tightly while standing to its right without associating with it.
        /// </summary>
        internal static void WriteTerm(SqlBuilder s, Term term, Expression expression)
        {
            Operator op = expression.Operator;
            bool right = op.IsPrefix() || !ReferenceEquals(term, expression[0]);
            term = term.Norm;
            Expression inner = term as Expression;
            bool group = term is Query && !expression.JoinsQueries
                || inner != null && (inner.Operator.Precedence() > op.Precedence()
                    || inner.Operator.Precedence() == op.Precedence() && right && !op.AssociatesWith(inner.Operator));
            term.WriteSQL(s.Begin(group)).End(group);
        }

        /// <summary>
        /// Writes "op a", "a op", "a BETWEEN b AND c", or the operands with the operator between
        /// them; AND and OR end the line, and a UNION stands on its own line.
        /// </summary>
        protected override SqlBuilder Write(SqlBuilder s)
        {
            Term norm = Norm;
            if (norm != this)
                return norm.WriteSQL(s);
            if (Operator.IsPrefix())
                return WriteOperand(Operator.Write(s).Spc(), 0);
            WriteOperand(s, 0);
            if (Operator.IsPostfix())
                return Operator.Write(s.Spc());
            for (int i = 1; i < Count; i++)
            {
                if (i == 2 && Operator.IsTernary())
                    s.Spc().AddRes("And").Spc();
                else if (JoinsQueries)
                    Operator.Write(s).Newline();
                else if (Operator.Base() == Operator.And || Operator.Base() == Operator.Or)
                    Operator.Write(s.Spc());
                else
                    Operator.Write(s.Spc()).Spc();
                WriteOperand(s, i);
            }
            return s;
        }

        private SqlBuilder WriteOperand(SqlBuilder s, int index)
        {
            Term term = index == 1 && Operator.IsString() ? Pattern(this[1]) : this[index];
            QueryBuilder queryBuilder = QueryBuilder;
            if (queryBuilder != null)
                queryBuilder.WriteExpressionTerm(s, this, term);
            else
                WriteTerm(s, term, this);
            return s;
        }

        /// <summary>
        /// StartingWith, Containing and EndingWith match their operand as plain text, with "%"
        /// after, around or before it; LIKE takes its pattern as given.
        /// </summary>
        private Term Pattern(Term term)
        {
            Operator op = Operator.Base();
            if (op == Operator.Like)
                return term;
            string head = op == Operator.StartingWith ? string.Empty : "%";
            string tail = op == Operator.EndingWith ? string.Empty : "%";
            Constant constant = term as Constant;
            if (constant != null)
                return new Constant(head + Regex.Replace(Convert.ToString(constant.Value), @"[\[_%]", "[$0]") + tail);
            Term pattern = term.Escape();
            if (head.Length > 0)
                pattern = new Sum(head, pattern);
            if (tail.Length > 0)
                pattern = new Sum(pattern, tail);
            return pattern;
        }
    }
}
