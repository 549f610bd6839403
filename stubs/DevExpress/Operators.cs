// Stand-in for the part of DevExpress's criteria API (DevExpress.Data.Filtering) that
// OblaVo.Filters.Conditions uses: the criteria nodes it builds, with the members it calls.
using System.Collections.Generic;

namespace DevExpress.Data.Filtering
{
	public enum BinaryOperatorType { Equal, NotEqual, Greater, GreaterOrEqual, Less, LessOrEqual, Like, BitwiseAnd }

	public enum GroupOperatorType { And, Or }

	public enum UnaryOperatorType { Not, IsNull }

	public enum FunctionOperatorType { CustomNonDeterministic, DateDiffDay }

	public enum Aggregate { Exists, Count }

	public class OperandProperty : CriteriaOperator
	{
		public OperandProperty(string propertyName)
		{
			PropertyName = propertyName;
		}

		public string PropertyName { get; set; }
	}

	public class OperandValue : CriteriaOperator
	{
		public OperandValue(object value)
		{
			Value = value;
		}

		public object Value { get; set; }
	}

	/// <summary>
	/// A value that a SQL generator writes into the statement as a literal.
	/// </summary>
	public class ConstantValue : OperandValue
	{
		public ConstantValue(object value)
			: base(value)
		{
		}
	}

	public class BinaryOperator : CriteriaOperator
	{
		public BinaryOperator()
		{
		}

		public BinaryOperator(CriteriaOperator leftOperand, CriteriaOperator rightOperand, BinaryOperatorType type)
		{
			LeftOperand = leftOperand;
			RightOperand = rightOperand;
			OperatorType = type;
		}

		public CriteriaOperator LeftOperand { get; set; }
		public CriteriaOperator RightOperand { get; set; }
		public BinaryOperatorType OperatorType { get; set; }
	}

	public class BetweenOperator : CriteriaOperator
	{
		public CriteriaOperator TestExpression { get; set; }
		public CriteriaOperator BeginExpression { get; set; }
		public CriteriaOperator EndExpression { get; set; }
	}

	/// <summary>
	/// Operands may hold null; a null operand, or a group left with no operands, places no
	/// restriction and is left out of the text.
	/// </summary>
	public class GroupOperator : CriteriaOperator
	{
		private readonly List<CriteriaOperator> mOperands = new List<CriteriaOperator>();

		public GroupOperator()
			: this(GroupOperatorType.And)
		{
		}

		public GroupOperator(params CriteriaOperator[] operands)
			: this(GroupOperatorType.And, operands)
		{
		}

		public GroupOperator(GroupOperatorType type, params CriteriaOperator[] operands)
		{
			OperatorType = type;
			if (operands != null)
				mOperands.AddRange(operands);
		}

		public GroupOperatorType OperatorType { get; set; }

		public List<CriteriaOperator> Operands
		{
			get { return mOperands; }
		}
	}

	public class UnaryOperator : CriteriaOperator
	{
		public UnaryOperator(UnaryOperatorType type, CriteriaOperator operand)
		{
			OperatorType = type;
			Operand = operand;
		}

		public UnaryOperatorType OperatorType { get; set; }
		public CriteriaOperator Operand { get; set; }
	}

	public class NotOperator : UnaryOperator
	{
		public NotOperator(CriteriaOperator operand)
			: base(UnaryOperatorType.Not, operand)
		{
		}
	}

	public class NullOperator : UnaryOperator
	{
		public NullOperator(string propertyName)
			: this(new OperandProperty(propertyName))
		{
		}

		public NullOperator(CriteriaOperator operand)
			: base(UnaryOperatorType.IsNull, operand)
		{
		}
	}

	/// <summary>
	/// For CustomNonDeterministic the first operand is an OperandValue holding the function's name.
	/// </summary>
	public class FunctionOperator : CriteriaOperator
	{
		public FunctionOperator(FunctionOperatorType type, params CriteriaOperator[] operands)
		{
			OperatorType = type;
			Operands = new List<CriteriaOperator>(operands);
		}

		public FunctionOperatorType OperatorType { get; set; }
		public List<CriteriaOperator> Operands { get; private set; }
	}

	/// <summary>
	/// An aggregate over a collection property, with an optional condition on its items.
	/// </summary>
	public class AggregateOperand : CriteriaOperator
	{
		public AggregateOperand(string collectionProperty, Aggregate type)
			: this(collectionProperty, type, null)
		{
		}

		public AggregateOperand(string collectionProperty, Aggregate type, CriteriaOperator condition)
			: this(new OperandProperty(collectionProperty), type, condition)
		{
		}

		protected AggregateOperand(OperandProperty collectionProperty, Aggregate type, CriteriaOperator condition)
		{
			CollectionProperty = collectionProperty;
			AggregateType = type;
			Condition = condition;
		}

		public OperandProperty CollectionProperty { get; set; }
		public Aggregate AggregateType { get; set; }
		public CriteriaOperator Condition { get; set; }
	}

	/// <summary>
	/// True when some item of the collection meets the condition.
	/// </summary>
	public class ContainsOperator : AggregateOperand
	{
		public ContainsOperator(OperandProperty collectionProperty, CriteriaOperator condition)
			: base(collectionProperty, Aggregate.Exists, condition)
		{
		}
	}
}
