/*
 * Base for every value in a query. Subclasses supply the data kind, from which the .NET type and
 * the boolean and lookup flags derive, and they supply the write method. Implicit conversions turn
 * bool, char, DateTime, double, Enum, int, Period and string values into Constant terms, so plain
 * values mix with terms. The overloaded operators then build Sum, Difference, Expression and other
 * nodes rather than computing values.
 */
using System;
using System.Collections.Generic;
using OblaVo.Utilities;

#pragma warning disable 1591

namespace Alsavia.SQL.Elements.Terms
{
  public abstract class Term : Element
  {
    public abstract DataKind DataKind { get; }

    public virtual Type DataType 
    {
      get { return Utils.ToDataType(DataKind); }
    }

    public Term IntStr
    {
      // Integers are wrapped in Function.Str and then Function.LTrim, while other kinds pass
      // through unchanged.
      get { return DataKind == DataKind.Integer ? Function.LTrim(Function.Str(this)) : this; }
    }

    protected internal virtual bool IsBoolean
    {
      get { return DataKind == DataKind.Boolean; }
    }

    public bool IsLookup
    {
      get { return Utils.IsLookup(DataKind); }
    }

    public virtual Term Negation
    {
      get { return new Expression(Operator.Not, this); }
    }

    protected internal virtual Term Norm
    {
      get { return this; }
    }

    public static Term Star = new StarTerm();

    public Term Escape()
    {
      // Escapes "[" first, so the brackets added for "_" and "%" are not escaped again. For
      // example, "a_%" becomes "a[_][%]".
      return Function.Replace(Function.Replace(Function.Replace(this, "[", "[[]"), "_", "[_]"), "%", "[%]");
    }

    public object Evaluate(IDictionary<string, object> dictionary)
    {
      // A new Evaluator over the given name-to-value map is made on each call.
      return new Evaluator(dictionary).Evaluate(this);
    }

    // implicit Conversions

    public static implicit operator Term(bool value)
    {
      return new Constant(value);
    }

    public static implicit operator Term(char value)
    {
      return new Constant(value);
    }

    public static implicit operator Term(DateTime value)
    {
      return new Constant(value);
    }

    public static implicit operator Term(double value)
    {
      return new Constant(value);
    }

    public static implicit operator Term(Enum value)
    {
      return new Constant(value);
    }

    public static implicit operator Term(int value)
    {
      return new Constant(value);
    }

    public static implicit operator Term(Period value)
    {
      return new Constant(value);
    }

    public static implicit operator Term(string value)
    {
      return new Constant(value);
    }

    // operators

    public static Term operator +(Term x, Term y)
    {
      return new Sum(x, y);
    }

    public static Term operator -(Term x, Term y)
    {
      return new Difference(x, y);
    }

    public static Term operator *(Term x, Term y)
    {
      return new Product(x, y);
    }

    public static Term operator /(Term x, Term y)
    {
      return new Quotient(x, y);
    }

    public static Term operator %(Term x, Term y)
    {
      // Modulo has no node class of its own and builds a plain Expression.
      return new Expression(x, Operator.Modulo, y);
    }

    /// <summary>
    /// Comparisons return an Expression rather than a bool, so x &lt; y builds SQL; C# requires
    /// &lt; and &gt; to be declared as a pair, as it does &lt;= and &gt;=.
    /// </summary>
    public static Expression operator <(Term x, Term y)
    {
      return new Expression(x, Operator.LessThan, y);
    }

    public static Expression operator >(Term x, Term y)
    {
      return new Expression(x, Operator.GreaterThan, y);
    }

    public static Expression operator <=(Term x, Term y)
    {
      return new Expression(x, Operator.NotGreaterThan, y);
    }

    public static Expression operator >=(Term x, Term y)
    {
      return new Expression(x, Operator.NotLessThan, y);
    }

    /// <summary>
    /// Defers to Negation, so a subclass that overrides it chooses its own negated form.
    /// </summary>
    public static Term operator !(Term term)
    {
      return term.Negation;
    }

    public static Expression operator &(Term x, Term y)
    {
      return new Conjunction(x, y);
    }

    public static Expression operator |(Term x, Term y)
    {
      return new Disjunction(x, y);
    }
  }
}
