/*
 * Maps a reference type name to the table and display column that dynamic field functions query.
 * Names without a case fall back to the generic ReferenceListItem table and its CalculatedPath
 * column.
 */
using DevExpress.Data.Filtering;

namespace OblaVo.Filters.Conditions
{
	/// <summary>
	/// Base class for dynamic field functions operating on reference lists.
	/// </summary>
	public abstract class DynamicFieldReferenceListFunction : DynamicFieldFunction
	{
		protected virtual string GetTable(string refType)
		{
			switch (refType)
			{
				case "Person":
					return "Person";
				case "Asset":
					return "EquipmentItem";
				case "Country":
					return "zCountry";
				case "Customer":
					return "yCustomer";
				case "Department":
					return "yDepartment";
				case "Supplier":
					return "ySupplier";
				default:
					return "ReferenceListItem";
			}
		}

		/// <summary>
		/// Customer, Department and Supplier have tables of their own in GetTable but fall to
		/// CalculatedPath here.
		/// </summary>
		protected virtual string GetColumn(string refType)
		{
			switch (refType)
			{
				case "Person":
					return "FullName";
				case "Asset":
					return "Number";
				case "Country":
					return "Name";
				default:
					return "CalculatedPath";
			}
		}
	}
}
