namespace OblaVo.Filters.Conditions
{
	/// <summary>
	/// Base class for dynamic field functions utilized reference list aided column sub values retrieval functions.
	/// </summary>
	public abstract class DynamicFieldReferenceListColumnFunction : DynamicFieldReferenceListFunction
	{
		/// <summary>
		/// Unlike the base mapping, every other type, Country included, uses Name rather than
		/// CalculatedPath.
		/// </summary>
		protected override string GetColumn(string refType)
		{
			switch (refType)
			{
				case "Person":
					return "FullName";
				case "Asset":
					return "Number";
				default:
					return "Name";
			}
		}
	}
}
