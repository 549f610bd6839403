using System.Collections.Generic;
using Alsavia.SQL.Elements.Terms;

namespace Alsavia.SQL.Elements
{
    /// <summary>
    /// Represents joins between sources of the from clause. Possible joins are, inner (default),
    /// left, right and full.
    /// </summary>
    public class Join : Relation
    {
        /// <summary>
        /// Builds the join from each column's own source, so both column terms must already be
        /// bound to a source.
        /// </summary>
        public Join(ColumnTerm leftColumn, ColumnTerm rightColumn)
            : this(leftColumn.Source, leftColumn, rightColumn.Source, rightColumn)
        {
        }

        /// <summary>
        /// The condition is written right term first, so the join reads "right = left" in the ON
        /// clause.
        /// </summary>
        public Join(Relation leftRelation, Term leftTerm, Relation rightRelation, Term rightTerm)
            : this(leftRelation, rightRelation, new Expression(rightTerm, Operator.Equal, leftTerm))
        {
        }

        public Join(Relation leftRelation, Relation rightRelation, Term condition)
            : this(leftRelation, rightRelation, condition, JoinKind.Inner)
        {
        }

        /// <summary>
        /// Full form; the shorter constructors all end here with an equality condition and an inner
        /// join by default.
        /// </summary>
        public Join(Relation leftRelation, Relation rightRelation, Term condition, JoinKind joinKind)
        {
            LeftRelation = leftRelation;
            RightRelation = rightRelation;
            Condition = condition;
            JoinKind = joinKind;
        }

        /// <summary>
        /// Gets the condition.
        /// </summary>
        /// <value>The condition.</value>
        public Term Condition { get; private set; }

        /// <summary>
        /// Gets the first source.
        /// </summary>
        /// <value>The first source.</value>
        public override Source FirstSource
        {
            get { return LeftRelation.FirstSource; }
        }

        /// <summary>
        /// Any kind outside the four listed renders as an empty string, so no join keyword is
        /// written at all.
        /// </summary>
        private string JoinString
        {
            get
            {
                switch (JoinKind)
                {
                    case JoinKind.Inner:
                        return "INNER JOIN";
                    case JoinKind.Left:
                        return "LEFT OUTER JOIN";
                    case JoinKind.Right:
                        return "RIGHT OUTER JOIN";
                    case JoinKind.Full:
                        return "FULL OUTER JOIN";
                    default:
                        return string.Empty;
                }
            }
        }

        public JoinKind JoinKind { get; private set; }

        /// <summary>
        /// Gets the left relation.
        /// </summary>
        /// <value>The left relation.</value>
        public Relation LeftRelation { get; private set; }

        /// <summary>
        /// Gets the right relation.
        /// </summary>
        /// <value>The right relation.</value>
        public Relation RightRelation { get; private set; }

        /// <summary>
        /// Gets the query builder associated with this instance. This instance can only have one query
        /// builder.
        /// </summary>
        public override QueryBuilder QueryBuilder
        {
            get { return LeftRelation.QueryBuilder; }
        }

        /// <summary>
        /// True only when both joins are inner; an inner join nested in an inner join needs no
        /// parentheses, while every other pairing does.
        /// </summary>
        private bool AssociatesWith(JoinKind joinKind)
        {
            return JoinKind == joinKind && joinKind == JoinKind.Inner;
        }

        /// <summary>
        /// Determines whether this instance contains the specified source. This method performs
        /// a recursive search on each of its items to test whether it contains the specified source.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        protected internal override bool Contains(Source source)
        {
            return LeftRelation.Contains(source) || RightRelation.Contains(source);
        }

        protected internal override Source FindSource(string tablePath)
        {
            return LeftRelation.FindSource(tablePath) ?? RightRelation.FindSource(tablePath);
        }

        /// <summary>
        /// Collects in source order, left relation, then condition, then right relation, so the
        /// WITH items keep the order they appear in the SQL.
        /// </summary>
        protected internal override void GetWithItems(List<WithItem> withItems)
        {
            LeftRelation.GetWithItems(withItems);
            Condition.GetWithItems(withItems);
            RightRelation.GetWithItems(withItems);
        }

        #region Private

        /// <summary>
        /// The text is built inside out: left relation, join keyword, right relation, then "ON" and
        /// the condition. A join nested on the right is put in parentheses unless both joins are
        /// inner, which keeps the nesting of outer joins from changing. For example, A LEFT JOIN (B
        /// INNER JOIN C) keeps the brackets, while A INNER JOIN B INNER JOIN C does not need them.
        /// </summary>
        protected override SqlBuilder Write(SqlBuilder s)
        {
            var rightJoin = RightRelation as Join;
            var wrap = rightJoin != null && !AssociatesWith(rightJoin.JoinKind);
            return Condition
                .WriteSQL(RightRelation
                              .WriteSQL(LeftRelation
                                            .WriteSQL(s)
                                            .Spc()
                                            .AddRes(JoinString)
                                            .Spc()
                                            .Begin(wrap)
                                            .Newline())
                              .End(wrap)
                              .Spc()
                              .AddRes("ON")
                              .Spc());
        }

        #endregion
    }
}
