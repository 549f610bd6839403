using System.Data;
using System;
using OblaVo.Utilities;
using Alsavia.SQL.Elements.Clauses;
using Alsavia.SQL.Metadata;
namespace Alsavia.SQL.Elements.Terms {
   /// <summary>
   /// The member names follow the server's property names. Reordering them changes the underlying
   /// numeric values.
   /// </summary>
   public enum SqlVariantProperty { BaseType, Precision, Scale, TotalBytes, Collation, MaxLength }
   public enum TypeProperty { AllowsNull, OwnerId, Precision, Scale, UsesAnsiTrim }
   /// <summary>
   /// None is 0, so an unset value means no aggregate.
   /// </summary>
   public enum AggregateFunction {
      None,
      AVG,
      CHECKSUM_AGG,
      COUNT,
      COUNT_BIG,
      GROUPING,
      MAX,
      MIN,
      SUM,
      STDEV,
      STDEVP,
      VAR,
      VARP,
   }
   /// <summary>
   /// Unknown is 0, the default for an unset category.
   /// </summary>
   public enum FunctionCategory {
      Unknown,
      Aggregate,
      DateTime,
      Mathematical,
      Metadata,
      Miscellaneous,
      String,
      XML
   }


   #region ViewSchemaEnums
   //Enumerations used for ObjectPropertyEx, ObjectProperty, ColumnProperty, DatabasePropertyEx, DatabaseProperty, FileGroupProperty, FileProperty, FullTextCatalogProperty, FullTextServiceProperty, IndexKeyProperty, and IndexProperty
   //http://msdn.microsoft.com/library/default.asp?url=/library/en-us/tsqlref/ts_set-set_59lx.asp


   public enum ColumnProperty {
      AllowsNull,
      ColumnId,
      FullTextTypeColumn,
      IsComputed,
      IsCursorType,
      IsDeterministic,
      IsFulltextIndexed,
      IsIdentity,
      IsIdNotForRepl,
      IsIndexable,
      IsOutParam,
      IsPrecise,
      IsRowGuidCol,
      IsSystemVerified,
      IsXmlIndexable,
      Precision,
      Scale,
      SystemDataAccess,
      UserDataAccess,
      UsesAnsiTrim
   }
   public enum DatabaseProperty {
      IsAnsiNullDefault,
      IsAnsiNullsEnabled,
      IsAnsiWarningsEnabled,
      IsAutoClose,
      IsAutoCreateStatistics,
      IsAutoShrink,
      IsAutoUpdateStatistics,
      IsBulkCopy,
      IsCloseCursorsOnCommitEnabled,
      IsDboOnly,
      IsDetached,
      IsEmergencyMode,
      IsFulltextEnabled,
      IsInLoad,
      IsInRecovery,
      IsInStandBy,
      IsLocalCursorsDefault,
      IsNotRecovered,
      IsNullConcat,
      IsOffline,
      IsParameterizationForced,
      IsQuotedIdentifiersEnabled,
      IsReadOnly,
      IsRecursiveTriggersEnabled,
      IsShutDown,
      IsSingleUser,
      IsSuspect,
      IsTruncLog,
      Version
   }
   public enum DatabasePropertyEx {
      Collation,
      ComparisonStyle,
      IsAnsiNullDefault,
      IsAnsiNullsEnabled,
      IsAnsiPaddingEnabled,
      IsAnsiWarningsEnabled,
      IsArithmeticAbortEnabled,
      IsAutoClose,
      IsAutoCreateStatistics,
      IsAutoShrink,
      IsAutoUpdateStatistics,
      IsCloseCursorsOnCommitEnabled,
      IsFulltextEnabled,
      IsInStandBy,
      IsLocalCursorsDefault,
      IsMergePublished,
      IsNullConcat,
      IsNumericRoundAbortEnabled,
      IsParameterizationForced,
      IsQuotedIdentifiersEnabled,
      IsPublished,
      IsRecursiveTriggersEnabled,
      IsSubscribed,
      IsSyncWithBackup,
      IsTornPageDetectionEnabled,
      LCID,
      Recovery,
      SQLSortOrder,
      Status,
      Updateability,
      UserAccess,
      Version
   }
   /// <summary>
   /// These names are lowercase, so ToString yields lowercase datepart names such as "dayofyear".
   /// </summary>
   public enum Datepart { year, quarter, month, dayofyear, day, week, weekday, hour, minute, second, millisecond }
   public enum FileGroupProperty { IsReadOnly, IsUserDefinedFG, IsDefault }
   public enum FileProperty { IsReadOnly, IsPrimaryFile, IsLogFile, SpaceUsed }
   public enum FullTextCatalogProperty {
      AccentSensitivity,
      IndexSize,
      ItemCount,
      LogSize,
      MergeStatus,
      PopulateCompletionAge,
      PopulateStatus,
      UniqueKeyCount
   }
   public enum FullTextServiceProperty { ResourceUsage, ConnectTimeout, IsFulltextInstalled, DataTimeout, LoadOSResources, VerifySignature }
   public enum IndexKeyProperty { ColumnId, IsDescending }
   public enum IndexProperty {
      IndexDepth,
      IndexFillFactor,
      IndexID,
      IsAutoStatistics,
      IsClustered,
      IsDisabled,
      IsFulltextKey,
      IsHypothetical,
      IsPadIndex,
      IsPageLockDisallowed,
      IsRowLockDisallowed,
      IsStatistics,
      IsUnique
   }
   public enum ObjectProperty {
      /// <summary>Is a primary or unique constraint, a check constraint, or a schema-bound view with an index</summary>
      CnstIsClustKey,
      /// <summary>Is a column constraint</summary>
      CnstIsColumn,
      /// <summary>Is a FOREIGN KEY constraint with cascade delete</summary>
      CnstIsDeleteCascade,
      /// <summary>Constraint is disabled, either because the CHECK constraint is disabled or because the index is a disabled unique index</summary>
      CnstIsDisabled,
      /// <summary>Constraint with a nonclustered index</summary>
      CnstIsNonclustKey,
      /// <summary>Constraint is NOT FOR REPLICATION</summary>
      CnstIsNotRepl,
      /// <summary>CHECK or FOREIGN KEY constraint is not trusted</summary>
      CnstIsNotTrusted,
      /// <summary>Is a FOREIGN KEY constraint with cascade update</summary>
      CnstIsUpdateCascade,
      /// <summary> True if the object is a trigger executed by an after DML statement (see TriggerExecTypeDesc)</summary>
      ExecIsAfterTrigger,
      /// <summary> True if session option ANSI_NULLS was ON when < object_name > module was created</summary>
      ExecIsAnsiNullsOn,
      /// <summary> True if the object is a trigger executed by a DELETE statement (see TriggerExecTypeDesc)</summary>
      ExecIsDeleteTrigger,
      /// <summary> True if the object is the first trigger executed by a DELETE statement</summary>
      ExecIsFirstDeleteTrigger,
      /// <summary> True if the object is the first trigger executed by an INSERT statement</summary>
      ExecIsFirstInsertTrigger,
      /// <summary> True if the object is the first trigger executed by an UPDATE statement</summary>
      ExecIsFirstUpdateTrigger,
      /// <summary> True if the object is a trigger executed by an INSERT statement (see TriggerExecTypeDesc)</summary>
      ExecIsInsertTrigger,
      /// <summary> True if the object is a trigger executed by an INSTEAD OF DML statement (see TriggerExecTypeDesc)</summary>
      ExecIsInsteadOfTrigger,
      /// <summary> True if the object is the last trigger executed by a DELETE statement</summary>
      ExecIsLastDeleteTrigger,
      /// <summary> True if the object is the last trigger executed by an INSERT statement</summary>
      ExecIsLastInsertTrigger,
      /// <summary> True if the object is the last trigger executed by an UPDATE statement</summary>
      ExecIsLastUpdateTrigger,
      /// <summary> True if session option QUOTED_IDENTIFIER was ON when <object_name> module was created</summary>
      ExecIsQuotedIdentOn,
      /// <summary> True if the object is a startup procedure</summary>
      ExecIsStartup,
      /// <summary> True if the trigger is disabled</summary>
      ExecIsTriggerDisabled,
      /// <summary> True if the trigger is created with the NOT FOR REPLICATION option</summary>
      ExecIsTriggerNotForRepl,
      /// <summary> True if the object is a trigger executed by an UPDATE statement (see TriggerExecTypeDesc)</summary>
      ExecIsUpdateTrigger,
      /// <summary> The object has an associated AFTER trigger</summary>
      HasAfterTrigger,
      /// <summary> The object has an associated DELETE trigger</summary>
      HasDeleteTrigger,
      /// <summary> The object has an associated Insert trigger</summary>
      HasInsertTrigger,
      /// <summary> The object has an associated INSTEAD OF trigger</summary>
      HasInsteadOfTrigger,
      /// <summary> The object has an associated UPDATE trigger</summary>
      HasUpdateTrigger,
      /// <summary> True if session option ANSI_NULLS is ON when <object_name> is created</summary>
      IsAnsiNullsOn,
      /// <summary> If the object is a check constraint: 1 = CHECK constraint on column, 0 = CHECK constraint on table</summary>
      IsCheckCnst,
      /// <summary> The object is a CHECK, FOREIGN KEY, or PRIMARY KEY constraint</summary>
      IsConstraint,
      /// <summary> The object is a DEFAULT constraint</summary>
      IsDefault,
      /// <summary> If the object is a default constraint: 1 = DEFAULT constraint on column, 0 = DEFAULT constraint on table</summary>
      IsDefaultCnst,
      /// <summary> True if a CLR function or stored procedure is declared to be deterministic</summary>
      IsDeterministic,
      /// <summary> True if the object is a (published) replication filter procedure that is never replicated (that is, it is executed on the subscriber)</summary>
      IsExecuted,
      /// <summary> Extended stored procedure</summary>
      IsExtendedProc,
      /// <summary> Foreign key constraint</summary>
      IsForeignKey,
      /// <summary> Index</summary>
      IsIndexed,
      /// <summary> True if index on view or CLR schema-bound function is allowed</summary>
      IsIndexable,
      /// <summary> True if the function is an inline table-valued function</summary>
      IsInlineFunction,
      ///<summary> True if this is a Microsoft-shipped object</summary>
      IsMSShipped,
      /// <summary> Primary key constraint</summary>
      IsPrimaryKey,
      /// <summary> Stored procedure</summary>
      IsProcedure,
      /// <summary> True if session option QUOTED_IDENTIFIER is ON when <object_name> is created </summary>
      IsQuotedIdentOn,
      /// <summary> Service Broker queue</summary>
      IsQueue,
      /// <summary> True if the object is a (published) replication filter procedure</summary>
      IsReplProc,
      /// <summary> Rule</summary>
      IsRule,
      /// <summary> True if the function is scalar</summary>
      IsScalarFunction,
      /// <summary> True if the function is schema-bound</summary>
      IsSchemaBound,
      /// <summary> True if the object is a system table</summary>
      IsSystemTable,
      /// <summary> True if the object is a table</summary>
      IsTable,
      /// <summary> True if the function is a table-valued function</summary>
      IsTableFunction,
      /// <summary> SQL trigger</summary>
      IsTrigger,
      /// <summary> Unique constraint</summary>
      IsUniqueCnst,
      /// <summary> True if the object is a user-defined table</summary>
      IsUserTable,
      /// <summary> View</summary>
      IsView,
      /// <summary> Owner ID</summary>
      OwnerId,
      /// <summary> True if the table has a delete trigger.</summary>
      TableDeleteTrigger,
      /// <summary> Number of delete triggers on the table</summary>
      TableDeleteTriggerCount,
      /// <summary> True if the full-text index is set to automatically update in the background</summary>
      TableFullTextBackgroundUpdateIndexOn,
      /// <summary> The full-text catalog ID of the full-text catalog in which the table is mapping</summary>
      TableFulltextCatalogId,
      /// <summary> True if the full-text index has change tracking on</summary>
      TableFulltextChangeTrackingOn,
      /// <summary> Number of documents processed since the last full-text population began</summary>
      TableFulltextDocsProcessed,
      TableFulltextFailCount,
      TableFulltextItemCount,
      TableFulltextKeyColumn,
      TableFulltextPendingChanges,
      TableFulltextPopulateStatus,
      TableHasActiveFulltextIndex,
      TableHasCheckCnst,
      TableHasClustIndex,
      TableHasDefaultCnst,
      TableHasDeleteTrigger,
      TableHasForeignKey,
      TableHasForeignRef,
      TableHasIdentity,
      TableHasIndex,
      TableHasInsertTrigger,
      TableHasNonclustIndex,
      TableHasPrimaryKey,
      TableHasRowGuidCol,
      TableHasTextImage,
      TableHasTimestamp,
      TableHasUniqueCnst,
      TableHasUpdateTrigger,
      TableInsertTrigger,
      TableInsertTriggerCount,
      TableIsFake,
      TableIsLockedOnBulkLoad,
      TableIsPinned,
      TableTextInRowLimit,
      TableUpdateTrigger,
      TableUpdateTriggerCount
   }
   public enum ObjectPropertyEx {
      BaseType,
      CnstIsClustKey,
      CnstIsColumn,
      CnstIsDeleteCascade,
      CnstIsDisabled,
      CnstIsNonclustKey,
      CnstIsNotRepl,
      CnstIsNotTrusted,
      CnstIsUpdateCascade,
      ExecIsAfterTrigger,
      ExecIsAnsiNullsOn,
      ExecIsDeleteTrigger,
      ExecIsFirstDeleteTrigger,
      ExecIsFirstInsertTrigger,
      ExecIsFirstUpdateTrigger,
      ExecIsInsertTrigger,
      ExecIsInsteadOfTrigger,
      ExecIsLastDeleteTrigger,
      ExecIsLastInsertTrigger,
      ExecIsLastUpdateTrigger,
      ExecIsQuotedIdentOn,
      ExecIsStartup,
      ExecIsTriggerDisabled,
      ExecIsTriggerNotForRepl,
      ExecIsUpdateTrigger,
      HasAfterTrigger,
      HasDeleteTrigger,
      HasInsertTrigger,
      HasInsteadOfTrigger,
      HasUpdateTrigger,
      IsAnsiNullsOn,
      IsCheckCnst,
      IsConstraint,
      IsDefault,
      IsDefaultCnst,
      IsDeterministic,
      IsExecuted,
      IsExtendedProc,
      IsForeignKey,
      IsIndexed,
      IsIndexable,
      IsInlineFunction,
      IsMSShipped,
      IsPrecise,
      IsPrimaryKey,
      IsProcedure,
      IsQuotedIdentOn,
      IsQueue,
      IsReplProc,
      IsRule,
      IsScalarFunction,
      IsSchemaBound,
      IsSystemTable,
      IsSystemVerified,
      IsTable,
      IsTableFunction,
      IsTrigger,
      IsUniqueCnst,
      IsUserTable,
      IsView,
      OwnerId,
      SchemaId,
      SystemDataAccess,
      TableDeleteTrigger,
      TableDeleteTriggerCount,
      TableFullTextBackgroundUpdateIndexOn,
      TableFulltextCatalogId,
      TableFullTextChangeTrackingOn,
      TableFulltextDocsProcessed,
      TableFulltextFailCount,
      TableFulltextItemCount,
      TableFulltextKeyColumn,
      TableFulltextPendingChanges,
      TableFulltextPopulateStatus,
      TableHasActiveFulltextIndex,
      TableHasCheckCnst,
      TableHasClustIndex,
      TableHasDefaultCnst,
      TableHasDeleteTrigger,
      TableHasForeignKey,
      TableHasForeignRef,
      TableHasIdentity,
      TableHasIndex,
      TableHasInsertTrigger,
      TableHasNonclustIndex,
      TableHasPrimaryKey,
      TableHasRowGuidCol,
      TableHasTextImage,
      TableHasTimestamp,
      TableHasUniqueCnst,
      TableHasUpdateTrigger,
      TableInsertTrigger,
      TableInsertTriggerCount,
      TableIsFake,
      TableIsLockedOnBulkLoad,
      TableIsPinned,
      TableTextInRowLimit,
      TableUpdateTrigger,
      TableUpdateTriggerCount,
      UserDataAccess
   }
   #endregion
   /// <summary>
   /// Flag values that can be combined. Params sets both bits (1 | 2 = 3).
   /// </summary>
   [Flags]
   public enum SigFlags {
      ParamNames = 1,
      ParamTypes = 2,
      Params = ParamNames | ParamTypes, // both
   }
}
