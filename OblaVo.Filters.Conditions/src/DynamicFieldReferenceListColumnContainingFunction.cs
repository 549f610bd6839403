/*
 * Builds a SQL Server EXISTS test that is true when some base-table row whose ID appears in the
 * dynamic field's comma-separated list has text in the chosen column that contains operands[3].
 * GetTable and GetColumn resolve the stripped query name in operands[0]. operands[1] is split into
 * field and column names, operands[2] is the SQL type for value() and CONVERT, and operands[3] is
 * inserted unstripped. Example: list 3,7 becomes ',3,7,', which matches '%,7,%' for ID 7.
 */
using System;
using OblaVo.Utilities;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo.DB;

namespace OblaVo.Filters.Conditions
{
    public class DynamicFieldReferenceListColumnContainingFunction : DynamicFieldReferenceListColumnFunction
    {
        public override string Name
        {
            get { return "DynamicFieldReferenceListColumnContaining"; }
        }

        public override Type ResultType(params Type[] operands)
        {
            return typeof(bool);
        }

        public override string Format(Type providerType, params string[] operands)
        {
            string strippedQueryName = DynamicFieldFunction.Strip(operands[0]);
            string baseTableName = GetTable(strippedQueryName);
            string dynamicFieldColumnNameWithType = DynamicFieldFunction.Strip(operands[1]);
            string dynamicFieldName;
            string dynamicFieldColumnName;
            DynamicFieldFunction.SplitFieldAndColumnName(dynamicFieldColumnNameWithType, out dynamicFieldName, out dynamicFieldColumnName);
            string columnName = GetColumn(strippedQueryName);
            // When the requested column is the query's own column, it is read directly; otherwise
            // the named Column element of the AdditionalColumns XML is read, skipping rows where
            // that XML is NULL. The REPLACE chain makes [, _ and % match literally, escaping [
            // first so the brackets added later stay intact.
            if (dynamicFieldColumnName.CompareTo(columnName) == 0)
                return string.Format(
                    "(EXISTS(SELECT * FROM (SELECT ALL [{6}] FROM {0} WHERE ',' + {1}.value('/{2}:{3}[1]/{2}:Value[1]','{4}') + ',' LIKE '%,' + CONVERT({4},ID) + ',%') PATHTABLE WHERE (PATHTABLE.[{6}] LIKE '%' + REPLACE(REPLACE(REPLACE({5}, '[', '[[]'), '_', '[_]'), '%', '[%]') + '%')))",
                    baseTableName, XmlColumnSpec, XmlNamespacePrefix, dynamicFieldName, DynamicFieldFunction.Strip(operands[2]),
                    operands[3], dynamicFieldColumnName);
            else
                return string.Format(
                    "(EXISTS(SELECT * FROM (SELECT ALL [AdditionalColumns] FROM {0} WHERE AdditionalColumns IS NOT NULL AND ',' + {1}.value('/{2}:{3}[1]/{2}:Value[1]','{4}') + ',' LIKE '%,' + CONVERT({4},ID) + ',%') COLTABLE WHERE (COLTABLE.AdditionalColumns.value('(/AdditionalData/Column[@name = ''{6}''])[1]','NVARCHAR(MAX)') LIKE '%' + REPLACE(REPLACE(REPLACE({5}, '[', '[[]'), '_', '[_]'), '%', '[%]') + '%')))",
                    baseTableName, XmlColumnSpec, XmlNamespacePrefix, dynamicFieldName, DynamicFieldFunction.Strip(operands[2]),
                    operands[3], dynamicFieldColumnName);
        }
    }
}
