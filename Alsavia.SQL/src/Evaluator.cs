/*
 * Computes a term's value in memory rather than in SQL, reading column values from a dictionary
 * keyed by column key. Evaluate dispatches by term type and recurses through expression operands
 * and function parameters. Unrecognised term types, missing columns and unsupported operator and
 * kind combinations all yield null.
 */
namespace Alsavia.SQL {

	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Alsavia.SQL.Elements;
	using Alsavia.SQL.Elements.Terms;

	using OblaVo.Utilities;

	public class Evaluator {

		private readonly IDictionary<string, object> Dictionary;

		public Evaluator(IDictionary<string, object> dictionary) {
			this.Dictionary = dictionary;
		}

		public object Evaluate(Term term) {
			if (term is ColumnTerm) {
				return this.EvaluateColumnTerm((ColumnTerm)term);
			}
			else if (term is Constant) {
				return EvaluateConstant((Constant)term);
			}
			else if (term is Expression) {
				return EvaluateExpression((Expression)term);
			}
			else if (term is Function) {
				return EvaluateFunction((Function)term);
			}
			else {
				return null;
			}
		}

		/// <summary>
		/// A missing key leaves value at its default, so the column evaluates to null rather than
		/// throwing.
		/// </summary>
		private object EvaluateColumnTerm(ColumnTerm columnTerm) {
			object value;
			this.Dictionary.TryGetValue(columnTerm.ColumnKey, out value);
			return value;
		}

		private static object EvaluateConstant(Constant constant) {
			return constant.Value;
		}

		private object EvaluateExpression(Expression expression) {
			object value = null;
			// A negation evaluates the un-negated form and inverts it; a result that is not a bool
			// becomes null.
			if (expression.Operator.IsNegation()) {
				value = this.Evaluate((!expression).Norm);
				if (value is bool) {
					return !((bool)value);
				}
				else {
					return null;
				}
			}
			// The first operand's DataKind selects the arithmetic for the whole chain.
			DataKind dataKind = expression[0].DataKind;
			// Operands are folded left to right, and any null operand makes the whole result null.
			// For example, Double operands 1, 2 and 3 under Plus give 3 after the second step and
			// 6 after the third.
			for (int i = 0; i < expression.Count; i++) {
				object operand = this.Evaluate(expression[i]);
				if (operand == null) {
					value = null;
					break;
				}
				value = i == 0
					? operand
					: CombineOperands(dataKind, value, expression.Operator, operand);
			}
			return value;
		}

		private object EvaluateFunction(Function function) {
			// Term parameters are evaluated first; other parameters pass through unchanged to
			// Invoke.
			object[] parms = function.Parameters
				.Select<object, object>(p => p is Term ? this.Evaluate((Term)p) : p)
				.ToArray();
			return function.Invoke(parms);
		}

		/// <summary>
		/// Only Double, Char and String kinds combine; every other kind yields null.
		/// </summary>
		private static object CombineOperands(DataKind dataKind, object x, Operator symbol, object y) {
			switch (dataKind) {
				case DataKind.Double: return CombineDoubles(x, symbol, y);
				case DataKind.Char:
				case DataKind.String: return CombineStrings(x, symbol, y);
				default: return null;
			}
		}

		private static double? CombineDoubles(object x, Operator symbol, object y) {
			double valueX = Convert.ToDouble(x);
			double valueY = Convert.ToDouble(y);
			switch (symbol) {
				case Operator.Plus: return valueX + valueY;
				case Operator.Minus: return valueX - valueY;
				case Operator.Multiply: return valueX * valueY;
				case Operator.Divide: return valueX / valueY;
				default: return null;
			}
		}

		/// <summary>
		/// Only Plus is defined for strings, as concatenation of the operands' ToString forms.
		/// </summary>
		private static string CombineStrings(object x, Operator symbol, object y) {
			string valueX = x.ToString();
			string valueY = y.ToString();
			switch (symbol) {
				case Operator.Plus: return valueX + valueY;
				default: return null;
			}
		}
	}
}
