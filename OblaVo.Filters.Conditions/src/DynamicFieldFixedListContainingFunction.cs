/*
 * Emits a test that reads the dynamic field's first Value as SQL type operands[1], wraps it in
 * commas and checks LIKE '%,%X%,%', so X may occur anywhere in the list. Example: ',red,green,'
 * matches X = ree.
 */
using System;
using OblaVo.Utilities;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo.DB;

namespace OblaVo.Filters.Conditions
{
    public class DynamicFieldFixedListContainingFunction : DynamicFieldFunction
    {
        public override string Name
        {
            get { return "DynamicFieldFixedListContaining"; }
        }

        public override Type ResultType(params Type[] operands)
        {
            return typeof(bool);
        }

        public override string Format(Type providerType, params string[] operands)
        {
            return string.Format("(',' + {0}.value('/{1}:{2}[1]/{1}:Value[1]','{3}') + ',' LIKE N'%,%{4}%,%')",
                XmlColumnSpec, XmlNamespacePrefix, DynamicFieldFunction.Strip(operands[0]), DynamicFieldFunction.Strip(operands[1]), DynamicFieldFunction.Strip(operands[2]));
        }
    }
}
