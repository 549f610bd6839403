/*
 * Builds an EXISTS test that is true when ID operands[3] is among the IDs in the dynamic field's
 * comma-separated list that also exist in the query's base table. operands[1] names the field and
 * operands[2] gives the SQL type for value() and CONVERT.
 */
using System;
using OblaVo.Utilities;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo.DB;

namespace OblaVo.Filters.Conditions
{
    public class DynamicFieldReferenceListEqualToFunction : DynamicFieldReferenceListFunction
    {
        public override string Name
        {
            get { return "DynamicFieldReferenceListEqualTo"; }
        }

        public override Type ResultType(params Type[] operands)
        {
            return typeof(bool);
        }

        public override string Format(Type providerType, params string[] operands)
        {
            string strippedQueryName = DynamicFieldFunction.Strip(operands[0]);
            string baseTableName = GetTable(strippedQueryName);
            string columnName = GetColumn(strippedQueryName);
            // Example: list 3,7 becomes ',3,7,', so only IDs 3 and 7 pass the inner filter, and
            // operands[3] = 7 matches.
            return string.Format(
                "(EXISTS(SELECT * FROM (SELECT ALL [ID] FROM {0} WHERE ',' + {1}.value('/{2}:{3}[1]/{2}:Value[1]','{4}') + ',' LIKE '%,' + CONVERT({4},ID) + ',%') IDTABLE WHERE (IDTABLE.[ID] = {5} )))",
                baseTableName, XmlColumnSpec, XmlNamespacePrefix, DynamicFieldFunction.Strip(operands[1]), DynamicFieldFunction.Strip(operands[2]),
                operands[3]);
        }
    }
}
