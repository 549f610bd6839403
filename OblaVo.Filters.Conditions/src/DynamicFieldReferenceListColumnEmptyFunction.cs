using System;
using DevExpress.Data.Filtering;

namespace OblaVo.Filters.Conditions
{
	/// <summary>
	/// Dynamic field function. Returns True when dynamic field $(Field)$ stores reference on $(RefTypeName)$ (one
	/// of the following list: Person, Equipment Item, Country, Customer, Department, Supplier or a reference list item)
	/// which additional column $(Column)$ is empty.
	/// </summary>
	/// <example>
	/// // returns True for all entries, whose dynamic field Cost refers to Equipment Item which "Serial" column is empty.
	/// DynamicFieldReferenceListColumnEmpty($(Cost)$, 'Asset', 'Serial') = True
	/// </example>
	public class DynamicFieldReferenceListColumnEmptyFunction : DynamicFieldReferenceListColumnFunction
	{
		public override string Name
		{
			get { return "DynamicFieldReferenceListColumnEmpty"; }
		}

		public override Type ResultType(params Type[] operands)
		{
			return typeof(bool);
		}

		public override string Format(Type providerType, params string[] operands)
		{
			// Operands: [0] reference type, [1] field.column path, [2] SQL type used to read the
			// XML value and convert ID, [3] "1" to match only empty values.
			string refType = Strip(operands[0]);
			string table = GetTable(refType);
			string fieldCol = Strip(operands[1]);

			string field;
			string column;
			SplitFieldAndColumnName(fieldCol, out field, out column);
			string index = GetColumn(refType);

			// Column must be present: a path without a dot leaves it null and this call throws.
			// The type's main column is read directly, other columns from AdditionalColumns XML.
			if (column.CompareTo(index) == 0)
			{
				// The stored value is a comma-separated ID list. Padding both sides with commas
				// matches whole IDs: ',3,12,' matches '%,12,%' but not '%,1,%'.
				return String.Format("(EXISTS(SELECT * FROM (SELECT ALL [{6}] FROM {0} WHERE ',' + {1}.value('/{2}:{3}[1]/{2}:Value[1]','{4}') + ',' LIKE '%,' + CONVERT({4},ID) + ',%') PATHTABLE WHERE (PATHTABLE.[{6}] LIKE {5})))", table, XmlColumnSpec, XmlNamespacePrefix, field, Strip(operands[2]), ((operands[3].Equals("1")) ? "''" : "'%'"), column);
			}
			else
			{
				return String.Format("(EXISTS(SELECT * FROM (SELECT ALL [AdditionalColumns] FROM {0} WHERE AdditionalColumns IS NOT NULL AND ',' + {1}.value('/{2}:{3}[1]/{2}:Value[1]','{4}') + ',' LIKE '%,' + CONVERT({4},ID) + ',%') COLTABLE WHERE (COLTABLE.AdditionalColumns.value('(/AdditionalData/Column[@name = ''{6}''])[1]','NVARCHAR(MAX)') LIKE {5})))", table, XmlColumnSpec, XmlNamespacePrefix, field, Strip(operands[2]), ((operands[3].Equals("1")) ? "''" : "'%'"), column);
			}
		}
	}
}
