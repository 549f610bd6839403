using System.Runtime.CompilerServices;

namespace Alsavia.SQL.Elements
{

    /// <summary>
    /// Static extension methods for Operators. Methods returning a Boolean value indicate
    /// whether the source having the specified characteristics.
    /// </summary>
    public static class OperatorExtensions
    {
        #region Static Methods

        /// <summary>
        /// An operator that is neither unary nor ternary counts as binary and gets 2.
        /// </summary>
        public static int Arity(this Operator op)
        {
            return op.IsUnary() ? 1 : op.IsTernary() ? 3 : 2;
        }

        /// <summary>
        /// Renders the specified operator as an SQL string. This method is implemented through
        /// the <see cref="M:ToString"/> method.
        /// </summary>
        /// <param name="op">Specifies the source.</param>
        public static string ToSQL(this Operator op)
        {
            return SqlBuilder.GetString(op.ToString());
        }

        /// <summary>
        /// Extracts the base from the operator by masking the negation flag out of the operator.
        /// </summary>
        /// <param name="op">Specifies the source.</param>
        public static Operator Base(this Operator op)
        {
            // Alt is the negation flag, so Base maps a negated operator to its plain form.
            return op & ~Operator.Alt;
        }

        /// <summary>
        /// Reports whether the operator can be negated: IN, postfix, comparison, period and string
        /// operators.
        /// </summary>
        public static bool HasNegation(this Operator op)
        {
            if (op.Base() == Operator.In)
            {
                return true;
            }
            return op.IsPostfix()
                || op.IsComparison()
                || op.IsPeriod()
                || op.IsString();
        }

        /// <summary>
        /// Returns a Boolean value indicating whether the source associates with itself.
        /// </summary>
        /// <param name="op">Specifies the source.</param>
        public static bool IsAssociative(this Operator op)
        {
            switch (op)
            {
                case Operator.Multiply:
                case Operator.Plus:
                case Operator.BitwiseAnd:
                case Operator.BitwiseOr:
                case Operator.BitwiseXor:
                case Operator.And:
                case Operator.Or:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns a Boolean value indicating whether the source is binary - not unary and not
        /// ternary.
        /// </summary>
        /// <param name="op">Specifies the source.</param>
        public static bool IsBinary(this Operator op)
        {
            return !op.IsUnary() && !op.IsTernary();
        }

        /// <summary>
        /// Returns a Boolean value indicating whether this instance is considered a Boolean
        /// operator.
        /// </summary>
        /// <param name="op">Specifies the source.</param>
        public static bool IsBoolean(this Operator op)
        {
            switch (op.Base())
            {
                case Operator.Not:
                case Operator.And:
                case Operator.Or:
                    return true;
            }
            // All operators that can be negated are Boolean.
            return op.HasNegation();
        }

        /// <summary>
        /// Returns a Boolean value indicating whether the source is commutative.
        /// </summary>
        /// <param name="op">Specifies the source.</param>
        public static bool IsCommutative(this Operator op)
        {
            switch (op.Base())
            {
                case Operator.Equal:
                    return true;
                default:
                    return op.IsAssociative();
            }
        }

        public static bool IsComparison(this Operator op)
        {
            switch (op.Base())
            {
                case Operator.Equal:
                case Operator.LessThan:
                case Operator.GreaterThan:
                case Operator.Between:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns a Boolean value indicating whether the source is infix. Note that all
        /// binary operators are infix, and some unary operators are postfix.
        /// </summary>
        /// <param name="op">Specifies the source.</param>
        public static bool IsInfix(this Operator op)
        {
            return !op.IsUnary();
        }

        public static bool IsNegation(this Operator op)
        {
            // True only for an operator that can be negated and that has the Alt flag set.
            return op.HasNegation() && op != op.Base();
        }

        public static bool IsPeriod(this Operator op)
        {
            switch (op.Base())
            {
                case Operator.Within:
                case Operator.UpTo:
                case Operator.Since:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns a Boolean value indicating whether this instance is postfix. Note that
        /// not all unary operators are postfix.
        /// </summary>
        public static bool IsPostfix(this Operator op)
        {
            switch (op.Base())
            {
                case Operator.True:
                case Operator.Empty:
                case Operator.Null:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns a Boolean value indicating whether this instance is prefix. Note that
        /// not all unary operators are prefix.
        /// </summary>
        /// <param name="op">Specifies the source.</param>
        public static bool IsPrefix(this Operator op)
        {
            switch (op.Base())
            {
                case Operator.Nop:
                // "~" Bitwise NOT.
                case Operator.BitwiseNot:
                case Operator.Positive:
                // Logical negation is a prefix.
                case Operator.Not:
                case Operator.All:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsString(this Operator op)
        {
            switch (op.Base())
            {
                case Operator.Like:
                case Operator.StartingWith:
                case Operator.Containing:
                case Operator.EndingWith:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsTernary(this Operator op)
        {
            switch (op.Base())
            {
                case Operator.Between:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsUnary(this Operator op)
        {
            return op.IsPrefix() || op.IsPostfix();
        }

        public static Operator Negation(this Operator op)
        {
            // Toggles the flag, so applying Negation twice gives back the original operator.
            return op ^ Operator.Alt;
        }

        /// <summary>
        /// A lower number binds tighter. Period and postfix operators rank with comparisons at 4,
        /// string operators rank at 8, and any operator not listed gets 0.
        /// </summary>
        public static int Precedence(this Operator op)
        {
            switch (op.Base())
            {
                case Operator.BitwiseNot:  // 1
                    return 1;
                case Operator.Multiply:  // 2
                case Operator.Modulo:
                    return 2;
                case Operator.Nop: // 3
                case Operator.Positive:
                case Operator.Plus:
                case Operator.BitwiseAnd:
                case Operator.BitwiseOr:
                case Operator.BitwiseXor:
                    return 3;
                case Operator.Equal: // 4
                case Operator.LessThan:
                case Operator.GreaterThan:
                    return 4;
                case Operator.Not: // 6
                    return 6;
                case Operator.And: // 7
                    return 7;
                case Operator.All: // 8
                case Operator.Or:
                case Operator.In:
                case Operator.Between:
                    return 8;
                case Operator.Union: // 9
                case Operator.UnionAll:
                case Operator.Assign:
                    return 9;
                default:
                    if (op.IsPeriod() || op.IsPostfix()) // 4
                    {
                        return 4;
                    }
                    if (op.IsString())
                    { // 8
                        return 8;
                    }
                    return 0;
            }
        }

        /// <summary>
        /// Swaps the sides of an ordering comparison. A negated operator is reversed through its
        /// base, so the flag is kept.
        /// </summary>
        public static Operator Reverse(this Operator op)
        {
            if (op.IsNegation())
            {
                return op.Negation().Reverse().Negation();
            }
            switch (op)
            {
                case Operator.LessThan:
                    return Operator.GreaterThan;
                case Operator.GreaterThan:
                    return Operator.LessThan;
                default:
                    return op;
            }
        }

        /// <summary>
        /// Grouping is dropped only for an associative operator followed by the same operator, or
        /// for a plus followed by a minus.
        /// </summary>
        public static bool AssociatesWith(this Operator op, Operator op2)
        {
            if (op == op2)
            {
                return op.IsAssociative();
            }
            return op == Operator.Plus && op2 == Operator.Minus;
        }

        /// <summary>
        /// Writes the SQL representation of the operator to the specified SqlBuilder, using the
        /// <see cref="M:ToSQL"/> method. AND and OR are followed by a new line.
        /// </summary>
        /// <param name="op">The operator.</param>
        /// <param name="s">The SqlBuilder to be modified.</param>
        public static SqlBuilder Write(this Operator op, SqlBuilder s)
        {
            s.Add(op.ToSQL());
            switch (op.Base())
            {
                case Operator.And:
                case Operator.Or:
                    s.Newline();
                    break;
            }
            return s;
        }
        #endregion
    }
}
