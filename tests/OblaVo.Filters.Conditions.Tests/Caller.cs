/*
 * Supplies the caller-side pieces that the condition tests plug into the library: field metadata
 * for an Issue, a location tree helper, a fixed identity and a path translator. IssueLookupValues
 * answers questions about types, captions and periods from two public dictionaries, and it holds
 * the helpers registered on it. Tests change those dictionaries to add fields or custom periods.
 * Session is set as the translator's identity provider, so user and department tokens become fixed
 * ids. IssuePaths, once hooked, renames paths, groups collection conditions and swaps values.
 */
using System.Collections;
using System.Collections.Generic;
using DevExpress.Data.Filtering;
using OblaVo.CommonInterfaces;
using OblaVo.Filters.Conditions;
using OblaVo.Metadata;
using OblaVo.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace OblaVo.Filters.Conditions.Tests
{
	/// <summary>
	/// The field types, captions and lookups of an "Issue", as a caller of the library supplies them.
	/// </summary>
	public class IssueLookupValues : ILookupValues
	{
		private readonly List<ILookupValueHelper> mHelpers = new List<ILookupValueHelper>();
		/// <summary>
		/// Public and mutable so that tests can add paths. GetDataType gives DataType.Unknown for
		/// any path missing here.
		/// </summary>
		public readonly Dictionary<string, DataType> Types = new Dictionary<string, DataType>
		{
			{ "Issue.Title", DataType.String }, { "Issue.Count", DataType.Number }, { "Issue.Cost", DataType.Decimal },
			{ "Issue.DepartmentID", DataType.Lookup }, { "Issue.AssignedToID", DataType.Lookup },
			{ "Issue.LocationID", DataType.HierarchicalLookup }, { "Issue.DueDate", DataType.Date },
		};
		/// <summary>
		/// Returned as is by GetPeriodValues. A test stores a range under key 3 and then refers to
		/// it as a Period of kind InPeriod with value 3.
		/// </summary>
		public readonly Dictionary<int, DateTimeRange> Periods = new Dictionary<int, DateTimeRange>();

		public string GetFieldCaption(string path) { return path == "Issue.DepartmentID" ? "Department" : string.Empty; }
		public IList GetLookupList(string path) { return new ArrayList(); }
		public string GetReferenceTypeName(string path) { return path.Contains("LocationID") ? "Location" : null; }
		/// <summary>
		/// Key 5 reads as Quality in display text; any other key reads as its number.
		/// </summary>
		public string GetValueCaption(string path, int key) { return key == 5 ? "Quality" : key.ToString(); }
		public string GetCalculatedFieldName() { return "Path"; }
		public string GetCalculatedPath(string path, int itemID) { return "Item" + itemID; }
		public DataType GetDataType(string path) { DataType type; return Types.TryGetValue(path, out type) ? type : DataType.Unknown; }
		public FieldMetadata GetFieldMetadata(string path) { return new FieldMetadata { FieldDataType = FieldDataType.Fixed }; }
		public IList<ILookupValueHelper> LookupHelpers { get { return mHelpers; } }
		public Dictionary<int, DateTimeRange> GetPeriodValues() { return Periods; }
		public void RegisterHelper(ILookupValueHelper helper) { mHelpers.Add(helper); }
	}

	/// <summary>
	/// The location tree: item 7 is "Sites\North", its calculated path.
	/// </summary>
	public class LocationHelper : LookupHelperBase
	{
		public LocationHelper(ILookupValues lookupProvider) : base(lookupProvider) { }
		public override string GetFieldName() { return "Location"; }
		/// <summary>
		/// Item 7 gives Sites\North and any other item gives Sites. The expected criteria add \%
		/// after this path to match everything below the item.
		/// </summary>
		public override string GetCalculatedPath(SimpleCondition condition) { return condition.Values[0].Equals(7) ? @"Sites\North" : @"Sites"; }
		public override string GetReferenceListFieldName() { return "List"; }
		public override string GetCalculatedFieldName() { return "CalculatedPath"; }
	}

	public class Session : IBacchusIdentityProvider
	{
		/// <summary>
		/// The ids that Token.Me and Token.MyDepartment are expected to become in translated
		/// criteria.
		/// </summary>
		public int GetCurrentUserID() { return 42; }
		public int GetCurrentUserDepartmentID() { return 7; }
	}

	/// <summary>
	/// An issue's collections and renamed properties, and a "me" shortcut for text fields.
	/// </summary>
	public class IssuePaths : CriteriaPathTranslatorBase
	{
		protected override IDictionary<string, string> GetCollectionPaths() { return new Dictionary<string, string> { { "Issue.Actions", "Actions" } }; }
		protected override IDictionary<string, string> GetPropertyPaths() { return new Dictionary<string, string> { { "Owner", "OwnerPerson.Name" } }; }

		protected override void CustomiseCriteria(CustomCriteriaEventArgs e)
		{
			// The static object.Equals compares without throwing when the value is null. Only the
			// literal @me is replaced.
			if (Equals(e.SourceCondition.GetValue(0), "@me"))
				e.Criteria = new ConstantValue("Ann");
		}
	}
}
