namespace Alsavia.SQL.Elements.Terms
{
    /// <summary>
    /// x + y: addition, or concatenation of strings.
    /// </summary>
    public class Sum : Expression
    {
        public Sum(Term x, Term y)
            : base(x, Operator.Plus, y)
        {
        }
    }

    /// <summary>
    /// x - y.
    /// </summary>
    public class Difference : Expression
    {
        public Difference(Term x, Term y)
            : base(x, Operator.Minus, y)
        {
        }
    }

    /// <summary>
    /// x * y.
    /// </summary>
    public class Product : Expression
    {
        public Product(Term x, Term y)
            : base(x, Operator.Multiply, y)
        {
        }
    }

    /// <summary>
    /// x / y.
    /// </summary>
    public class Quotient : Expression
    {
        public Quotient(Term x, Term y)
            : base(x, Operator.Divide, y)
        {
        }
    }

    /// <summary>
    /// x AND y.
    /// </summary>
    public class Conjunction : Expression
    {
        public Conjunction(Term x, Term y)
            : base(x, Operator.And, y)
        {
        }
    }

    /// <summary>
    /// Terms joined with OR; it can start empty and grow with Add.
    /// </summary>
    public class Disjunction : Expression
    {
        public Disjunction()
            : base(Operator.Or)
        {
        }

        public Disjunction(Term x, Term y)
            : base(x, Operator.Or, y)
        {
        }

        public void Add(Term term)
        {
            Terms.Add(term);
        }
    }
}
