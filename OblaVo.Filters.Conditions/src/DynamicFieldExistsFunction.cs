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
            string strippedQueryName = DynamicFieldFunction.Strip(operands[0]);
            string dynamicFieldColumnName;
            string dynamicFieldColumnTypeName;
            DynamicFieldFunction.SplitFieldAndColumnName(strippedQueryName, out dynamicFieldColumnName, out dynamicFieldColumnTypeName);
            return string.Format("{0}.exist('/{1}:{2}[1]') = 1", XmlColumnSpec, XmlNamespacePrefix, dynamicFieldColumnName);
        }
    }
}
