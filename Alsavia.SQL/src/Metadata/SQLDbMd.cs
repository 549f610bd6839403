namespace Alsavia.SQL.Metadata {
   using System;
   using OblaVo.Utilities;

   /// <summary>
   /// Flag values that can be combined. None (0) requests neither option.
   /// </summary>
   [Flags]
   public enum MetadataOptions {
      None = 0x00000000,
      IncludeDynamicColumns = 0x00000001,
      OmitOccurrenceModule = 0x00000002,
   }
   /// <summary>
   /// Flag values that can be combined. Several bits are set only by users in layouts or xml raw
   /// data, never by metadata, as the member notes say.
   /// </summary>
   [Flags]
   public enum ColumnFlags {
      None = 0x0000000,
      Archived = 0x00000001, // always false
      IsConfidential = 0x00000002,// User defined in layouts and in xml raw data, never in metadata
      IsMatchingField = 0x00000004,
      IsMultiSelect = 0x00000008,  // User defined in layouts and in xml raw data, never in metadata
      IsSummaryField = 0x00000010, // User defined in layouts and in xml raw data, never in metadata
      OfficeUseOnly = 0x00000020, // User defined in layouts, always false in metadata
   }
}
