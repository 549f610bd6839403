// Stand-in for the part of DevExpress's criteria API that OblaVo.Filters.Conditions uses: the
// writer of criteria-language text behind CriteriaOperator.ToString(), in the namespace
// DevExpress.Data.Filtering.Helpers that 006's files import.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DevExpress.Data.Filtering.Helpers
{
	/// <summary>
	/// Writes a criteria tree as text, e.g. ([A] = 1 Or [B] = 2) And Not ([Due] Is Null).
	/// Null operands and empty groups place no restriction and are left out; a tree with nothing
	/// left gives an empty string.
	/// </summary>
	public static class CriteriaText
	{
		// Precedence of what a node writes: a plain operand, a bitwise And, a comparison, a Not,
		// a group.
		private const int Operand = 0, Bitwise = 1, Comparison = 2, Negation = 3, Group = 4;

		public static string Write(CriteriaOperator criteria)
		{
			int precedence;
			return Write(criteria, out precedence) ?? string.Empty;
		}

		private static string Write(CriteriaOperator criteria, out int precedence)
		{
			precedence = Operand;
			if (ReferenceEquals(criteria, null))
				return null;
			if (criteria is OperandValue)
				return WriteValue(((OperandValue)criteria).Value);
			if (criteria is OperandProperty)
				return "[" + ((OperandProperty)criteria).PropertyName + "]";
			BinaryOperator binary = criteria as BinaryOperator;
			if (binary != null)
			{
				precedence = binary.OperatorType == BinaryOperatorType.BitwiseAnd ? Bitwise : Comparison;
				return WriteOperand(binary.LeftOperand, precedence) + " " + Symbol(binary.OperatorType) + " " + WriteOperand(binary.RightOperand, precedence);
			}
			BetweenOperator between = criteria as BetweenOperator;
			if (between != null)
			{
				precedence = Comparison;
				return WriteOperand(between.TestExpression, Comparison) + " Between(" + Write(between.BeginExpression) + ", " + Write(between.EndExpression) + ")";
			}
			UnaryOperator unary = criteria as UnaryOperator;
			if (unary != null)
			{
				int inner;
				string operand = Write(unary.Operand, out inner);
				if (operand == null)
					return null;
				if (unary.OperatorType == UnaryOperatorType.IsNull)
				{
					precedence = Comparison;
					return Wrap(operand, inner >= Comparison) + " Is Null";
				}
				precedence = Negation;
				return "Not " + Wrap(operand, inner != Operand);
			}
			GroupOperator group = criteria as GroupOperator;
			if (group != null)
			{
				List<string> parts = new List<string>();
				CriteriaOperator single = null;
				foreach (CriteriaOperator operand in group.Operands)
				{
					string text = WriteOperand(operand, Group);
					if (text != null)
					{
						parts.Add(text);
						single = operand;
					}
				}
				if (parts.Count < 2)
					return parts.Count == 0 ? null : Write(single, out precedence);
				precedence = Group;
				return string.Join(group.OperatorType == GroupOperatorType.And ? " And " : " Or ", parts);
			}
			FunctionOperator function = criteria as FunctionOperator;
			if (function != null)
			{
				IEnumerable<CriteriaOperator> arguments = function.Operands;
				string name = function.OperatorType.ToString();
				if (function.OperatorType == FunctionOperatorType.CustomNonDeterministic)
				{
					name = Convert.ToString(((OperandValue)function.Operands[0]).Value);
					arguments = arguments.Skip(1);
				}
				return name + "(" + string.Join(", ", arguments.Select(a => Write(a))) + ")";
			}
			AggregateOperand aggregate = criteria as AggregateOperand;
			if (aggregate != null)
				return Write(aggregate.CollectionProperty) + "[" + Write(aggregate.Condition) + "]" + (aggregate.AggregateType == Aggregate.Exists ? string.Empty : "." + aggregate.AggregateType + "()");
			// A node type not handled above throws here. DevExpress's own writer gives text for
			// every criteria operator it defines.
			throw new NotSupportedException(criteria.GetType().Name);
		}

		/// <summary>
		/// An operand of a node is put in parentheses when it binds no tighter than the node.
		/// </summary>
		private static string WriteOperand(CriteriaOperator operand, int precedence)
		{
			int inner;
			string text = Write(operand, out inner);
			return text == null ? null : Wrap(text, inner != Operand && inner >= precedence);
		}

		private static string Wrap(string text, bool wrap)
		{
			return wrap ? "(" + text + ")" : text;
		}

		private static string Symbol(BinaryOperatorType type)
		{
			switch (type)
			{
				case BinaryOperatorType.Equal: return "=";
				case BinaryOperatorType.NotEqual: return "<>";
				case BinaryOperatorType.Greater: return ">";
				case BinaryOperatorType.GreaterOrEqual: return ">=";
				case BinaryOperatorType.Less: return "<";
				case BinaryOperatorType.LessOrEqual: return "<=";
				case BinaryOperatorType.Like: return "Like";
				// Every other operator type, arithmetic included, is written as & here. DevExpress
				// writes each with its own symbol, such as + or -.
				default: return "&";
			}
		}

		private static string WriteValue(object value)
		{
			if (value == null)
				return "null";
			if (value is bool)
				return (bool)value ? "True" : "False";
			if (value is long)
				return ((long)value).ToString(CultureInfo.InvariantCulture) + "L";
			if (value is decimal)
				return WithPoint(((decimal)value).ToString(CultureInfo.InvariantCulture)) + "m";
			if (value is float)
				return WithPoint(((float)value).ToString("R", CultureInfo.InvariantCulture)) + "f";
			if (value is double)
				return WithPoint(((double)value).ToString("R", CultureInfo.InvariantCulture));
			if (value is int || value is short || value is byte)
				return Convert.ToString(value, CultureInfo.InvariantCulture);
			if (value is DateTime)
			{
				DateTime date = (DateTime)value;
				string format = date.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : date.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fffffff";
				return "#" + date.ToString(format, CultureInfo.InvariantCulture) + "#";
			}
			if (value is Guid)
				return "{" + value + "}";
			return "'" + value.ToString().Replace("'", "''") + "'";
		}

		private static string WithPoint(string number)
		{
			return number.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? number + ".0" : number;
		}
	}
}
