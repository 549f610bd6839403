// Stand-in for the part of DevExpress's criteria API (DevExpress.Data.Filtering) that
// OblaVo.Filters.Conditions uses, written from that part's calls. ToString writes criteria-language
// text; Parse reads the two shapes that the translator builds.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering.Helpers;

namespace DevExpress.Data.Filtering
{
	public abstract class CriteriaOperator
	{
		private static readonly Dictionary<string, ICustomFunctionOperator> mCustomFunctions = new Dictionary<string, ICustomFunctionOperator>();

		/// <summary>
		/// Registers a custom function process-wide under its Name.
		/// </summary>
		public static void RegisterCustomFunction(ICustomFunctionOperator function)
		{
			lock (mCustomFunctions)
				mCustomFunctions.Add(function.Name, function);
		}

		/// <summary>
		/// Returns the registered function of that name, or null.
		/// </summary>
		public static ICustomFunctionOperator GetCustomFunction(string name)
		{
			ICustomFunctionOperator function;
			lock (mCustomFunctions)
				return mCustomFunctions.TryGetValue(name, out function) ? function : null;
		}

		/// <summary>
		/// Reads "Function(path,path)" and "path is [not] null".
		/// </summary>
		public static CriteriaOperator Parse(string criteria, params object[] parameters)
		{
			Match m = Regex.Match(criteria, @"^\s*(\w+)\s*\((.*)\)\s*$");
			FunctionOperatorType type;
			if (m.Success && Enum.TryParse(m.Groups[1].Value, true, out type))
			{
				List<CriteriaOperator> operands = new List<CriteriaOperator>();
				foreach (string operand in m.Groups[2].Value.Split(','))
					operands.Add(new OperandProperty(operand.Trim().TrimStart('[').TrimEnd(']')));
				return new FunctionOperator(type, operands.ToArray());
			}
			m = Regex.Match(criteria, @"^\s*\[?([^\]\s]+)\]?\s+is\s+(not\s+)?null\s*$", RegexOptions.IgnoreCase);
			if (m.Success)
			{
				CriteriaOperator isNull = new NullOperator(m.Groups[1].Value);
				return m.Groups[2].Success ? new NotOperator(isNull) : isNull;
			}
			throw new ArgumentException("Criteria cannot be parsed: " + criteria, "criteria");
		}

		public static CriteriaOperator operator !(CriteriaOperator operand)
		{
			return new NotOperator(operand);
		}

		public static implicit operator CriteriaOperator(string value)
		{
			return new OperandValue(value);
		}

		public static implicit operator CriteriaOperator(int value)
		{
			return new OperandValue(value);
		}

		public override string ToString()
		{
			return CriteriaText.Write(this);
		}
	}

	public interface ICustomFunctionOperator
	{
		string Name { get; }
		Type ResultType(params Type[] operands);
		object Evaluate(params object[] operands);
	}

	public interface ICustomFunctionOperatorFormattable : ICustomFunctionOperator
	{
		string Format(Type providerType, params string[] operands);
	}
}
