/*
 * Enumerations for the metadata model: the kind of change reported by store events, and the field
 * and data type codes a member can carry.
 */
using System;

namespace OblaVo.Metadata
{
    public enum ChangeType
    {
        Added = 0,
        Removed = 1,
        Changed = 2
    }

    public enum FieldDataType
    {
        Virtual = 0,
        String = 1,
        Numeric = 2,
        Date = 3,
        DateTime = 4,
        Reference = 5,
        Money = 6,
        Boolean = 7,
        Fixed = 8,
        HierarchicalField = 9
    }

    public enum FieldDataSubType
    { 
        None = 0,
        Hierarchy = 1,
        Flat = 2,
        Person = 3,
        Memo = 4,
        Integer = 5,
        Float = 6
    }
    
    /// <summary>
    /// Explicit numbers keep each code fixed; MemberInfo starts new members at String.
    /// </summary>
    public enum DataType
    {
        Unknown = 0,
        Boolean = 1,
        Integer = 2,
        Float = 3,
        Money = 4,
        Date = 5,
        String = 6,
        Text = 7,
        FlatLookup = 8,
        HierLookup = 9,
        Blob = 10,
        Any = 11,
        Xml = 12,
        FixedList = 13,
        Year2 = 14,
        Year4 = 15,
        Memo = 16,
        LongLookup = 17,
        AlsaviaGUID = 18,
        Period = 19,
        /// <summary>
        /// The names that filter conditions use for the values above.
        /// </summary>
        Default = Unknown,
        /// <summary>
        /// Aliases share values, so Enum.ToString on such a value may print either name, while
        /// parsing either name gives the same value.
        /// </summary>
        Logical = Boolean,
        Number = Integer,
        Decimal = Float,
        Currency = Money,
        Lookup = FlatLookup,
        HierarchicalLookup = HierLookup,
        Attachment = Blob
    }
    public enum SubDataType
    { 
        Lookup = 0,
        NVarchar = 1,
        NText = 2,
        Enumeration = 3,
        None = 4
    }
}
