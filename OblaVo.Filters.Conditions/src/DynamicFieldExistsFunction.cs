/*
 * Defines the DynamicFieldExists function, which emits a SQL Server xml exist() test on
 * XmlColumnSpec. The test is true when the document has a root element, under XmlNamespacePrefix,
 * named after the dynamic field.
 */
using System;
using OblaVo.Utilities;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo.DB;

namespace OblaVo.Filters.Conditions
{
    public class DynamicFieldExistsFunction : DynamicFieldFunction
    {
        public override string Name
        {
            get { return "DynamicFieldExists"; }
        }

        public override Type ResultType(params Type[] operands)
        {
            return typeof(bool);
        }

        public override string Format(Type providerType, params string[] operands)
        {
            string dynamicFieldPath = DynamicFieldFunction.Strip(operands[0]);
            string dynamicFieldName;
            string dynamicFieldColumnName;
            // The column part from SplitFieldAndColumnName is not used; only the field name enters
            // the XPath.
            DynamicFieldFunction.SplitFieldAndColumnName(dynamicFieldPath, out dynamicFieldName, out dynamicFieldColumnName);
            return string.Format("{0}.exist('/{1}:{2}[1]') = 1", XmlColumnSpec, XmlNamespacePrefix, dynamicFieldName);
        }
    }
}
