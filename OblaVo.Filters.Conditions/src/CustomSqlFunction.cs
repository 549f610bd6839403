/*
 * Defines a function named CustomSql, typed as string, whose SQL is the stripped first operand in
 * parentheses, with each doubled single quote turned back into one.
 */
using System;
using OblaVo.Utilities;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo.DB;

namespace OblaVo.Filters.Conditions
{
    public class CustomSqlFunction : DynamicFieldFunction
    {
        public override string Name
        {
            get { return "CustomSql"; }
        }

        public override Type ResultType(params Type[] operands)
        {
            return typeof(string);
        }

        public override string Format(Type providerType, params string[] operands)
        {
            return string.Format("({0})", Strip(operands[0]).Replace("''", "'"));
        }
    }
}
