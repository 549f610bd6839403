using System;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;

namespace OblaVo.Filters.Conditions
{
    /// <summary>
    /// Enables condition to define restriction on dynamic field.
    /// Generic dynamic field function implements basic functionality like property wrapper strip
    /// and so on. Do not use it directly, descendants should be used instead.
    /// </summary>
    public abstract class DynamicFieldFunction : ICustomFunctionOperatorFormattable
    {
        /// <summary>
        /// Inserted as the XML column expression in generated SQL; the prefix below qualifies the
        /// XPath element names.
        /// </summary>
        protected const string XmlColumnSpec = "OccurrenceAlias.ReportDataXml";
        protected const string XmlNamespacePrefix = "NS";

        public abstract string Name { get; }
        public abstract Type ResultType(params Type[] operands);
        /// <summary>
        /// These functions exist only as SQL text from Format; any client-side evaluation throws.
        /// </summary>
        public object Evaluate(params object[] operands)
        {
            throw new System.NotImplementedException("Nondeterministic custom function '" + Name + "' cannot be evaluated on the client side.");
        }

        public abstract string Format(Type providerType, params string[] operands);

        /// <summary>
        /// Strips wrappper element from property argument passed by a criteria engine.
        /// 
        /// In fact criteria engine wraps property parameters into $(param)$ form in order to
        /// distinguish between custom function operands and Format() function arguments -- the latter can additionaly
        /// conain property values rather then pure calculated member names.
        /// </summary>
        /// <param name="input">Input string wrapped into $()$ form</param>
        /// <returns>String without wrappers</returns>
        protected static string Strip(string input)
        {
            // Removes the first two characters and the last one. Input shorter than three
            // characters throws ArgumentOutOfRangeException.
            return input.Substring(2, input.Length - 3);
        }

        /// <summary>
        /// Checks is specified path targets the dynamic field.
        /// </summary>
        /// <param name="path">Path to check</param>
        /// <returns>True if path is dynamic field access path</returns>
        protected static bool IsDynamicColumn(string path)
        {
            // Not anchored at the start: matches 'F' plus 32 hex digits followed by at least one
            // character anywhere in the path, in either case.
            return Regex.Match(path, @"F[0-9a-f]{32}.+$", RegexOptions.IgnoreCase).Success;
        }

        protected static void SplitFieldAndColumnName(string fieldCol, out string field, out string column)
        {
            string snippet = fieldCol;
            // Splits at the last dot, so the field part may itself contain dots. Without a dot,
            // column is null; a trailing dot gives an empty column.
            int pos = snippet.LastIndexOf('.');
            if (pos != -1)
            {
                field = snippet.Substring(0, pos);
                column = snippet.Substring(pos + 1, snippet.Length - pos - 1);
            }
            else
            {
                field = fieldCol;
                column = null;
            }
        }
    }
}
