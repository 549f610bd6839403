using OblaVo.Metadata;

namespace OblaVo.Filters.Conditions
{
    /// <summary>
    /// FieldMetadata encapsulates metadata about filterable data fields.
    /// </summary>
    public class FieldMetadata
    {
        /// <summary>
        /// The four properties are independent; nothing here derives one from another or checks
        /// them together.
        /// </summary>
        public Utilities.DataKind DataKind { get; set; }
        public DataType DataType { get; set; }
        public FieldDataType FieldDataType { get; set; }
        public FieldDataSubType FieldDataSubType { get; set; }
    }
}
