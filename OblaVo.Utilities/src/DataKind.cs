namespace OblaVo.Utilities {

	/// <summary>
	/// Server-independent kind of the data in a column or term. The names of one group are the same
	/// value. The list and lookup kinds carry the ValidList, Lookup, ValidHier or LookupHier bit,
	/// which ordinary kinds don't use.
	/// </summary>
	public enum DataKind {
		// no kind
		Empty = 0,
		Nothing = Empty,
		NONE = Empty,
		Unknown = Empty,
		Undefined = Empty,
		Invalid = 0x01,

		// plain values
		Logical = 0x02,
		Boolean = Logical,
		Bool = Logical,
		Integral = 0x03,
		Integer = Integral,
		Int = Integral,
		Int32 = Integral,
		Number = 0x04,
		Double = Number,
		Float = Number,
		NumberWithCurrency = 0x05,
		DateTime = 0x06,
		AlphaOnly = 0x07,
		String = AlphaOnly,
		AlphaNumeric = 0x08,
		Char = AlphaNumeric,
		Binary = 0x09,

		// references to other tables
		SingleSelectReference = 0x10,
		Reference = SingleSelectReference,
		MultiSelectReference = 0x11,
		Collection = MultiSelectReference,
		SingleAddressableSelect = 0x12,
		Queue = SingleAddressableSelect,
		MultiAddressableSelect = 0x13,

		// lookup bits
		ValidList = 0x100,
		Lookup = 0x200,
		ValidHier = 0x400,
		LookupHier = 0x800,

		// list and lookup kinds
		ListCode = ValidList | 0x01,
		ListDescr = ValidList | 0x02,
		ListUCase = ValidList | 0x03,
		LookupCode = Lookup | 0x01,
		LookupDescr = Lookup | 0x02,
		LookupUCase = Lookup | 0x03,
	}
}
