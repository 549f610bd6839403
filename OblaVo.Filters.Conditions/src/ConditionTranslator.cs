/*
 * Translates a tree of filter conditions into DevExpress CriteriaOperator trees. ToCriteria clones
 * the root, hands its lookup metadata down the tree, rewrites malformed conditions and recurses:
 * compound nodes become group operators, and simple nodes go by data type to the string, numeric,
 * date, logical, lookup or hierarchical builders. Conditions that reach into child collections
 * become Contains or Count aggregates; such conditions are found through the static prefix map or
 * the TranslateCollection handler, and sibling conditions on one collection are folded into a
 * single Contains. Dynamic fields, recognised by an F followed by 32 hex digits, become calls to
 * the custom functions that the static constructor registers. The path handlers, the identity
 * provider and the function list are static and shared, and each translation reads them as it
 * runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;
using OblaVo.CommonInterfaces;
using OblaVo.Metadata;
using OblaVo.QueryBuilder;
using OblaVo.Utilities;

namespace OblaVo.Filters.Conditions
{
    /// <summary>
    /// Static extension class. Its state lives in static fields, set up by the static constructor
    /// and by the public handler fields, so every caller in the process shares it.
    /// </summary>
    public static class ConditionTranslator
    {
        #region Constants

        /// <summary>
        /// Matches whitespace followed by an asterisk anywhere in a condition's text.
        /// ConvertInvalidConditions drops simple conditions whose text matches.
        /// </summary>
        private const string SelectAllRegEx = @"\s\*";
        /// <summary>
        /// Matches a slash and any digits after it, e.g. "/12" at the end of a field name. The
        /// digits may be absent, so a bare slash also matches. Used to read the list id appended to
        /// a field name and to strip it.
        /// </summary>
        private const string UserDefinedListIdRegEx = @"(\/\d*)";
        /// <summary>
        /// An F followed by 32 letters or digits anywhere in a field name. GetDataTypeDyadic uses
        /// it to treat string values on such fields as lookups.
        /// </summary>
        private const string DynamicFieldRegEx = @"F[a-zA-Z0-9]{32}";
        /// <summary>
        /// Same pattern with one character of any kind on each side, because the dots are
        /// unescaped. The id must therefore sit inside a longer name, e.g. "X.F&lt;32
        /// chars&gt;.Name".
        /// </summary>
        private const string ContainsDynamicFieldRegEx = @".F[a-zA-Z0-9]{32}.";
        /// <summary>
        /// Anchored form that needs exactly one character after the 32, at the end of the name.
        /// EndsWithPeriod uses it to find names that end one character after the id, such as
        /// "F&lt;32 chars&gt;.".
        /// </summary>
        private const string DynamicFieldEndsWithPeriodRegEx = @".F[a-zA-Z0-9]{32}.$";
        /// <summary>
        /// Splits search text into terms: either a run with no quote or space, or a whole
        /// double-quoted phrase. For example, fire "smoke alarm" gives the terms fire and "smoke
        /// alarm".
        /// </summary>
        private const string ContainsWithQuotesRegex = "[^\" ]+|\"[^\"]*\"";
        /// <summary>
        /// Matches only double-quoted phrases with at least one character inside. Unquoted words
        /// are ignored.
        /// </summary>
        private const string ContainsChildCollectionCriteriaRegex = @"""[^""]+""";

        #endregion

        #region Properties

        /// <summary>
        /// Returns the live list, so callers can add to it. Only the entries present when the
        /// static constructor runs are registered with CriteriaOperator.
        /// </summary>
        public static IList<ICustomFunctionOperator> CustomFunctionOperators { get { return mCustomFunctionOperators; } }

        /// <summary>
        /// Supplies the current user and department ids used by TranslateToken. While it is null,
        /// tokens pass through untranslated.
        /// </summary>
        public static IBacchusIdentityProvider IdentityProvider
        {
            get { return mIdentityProvider; }
            // Assigning pushes the same provider into each operator in the list that implements
            // the identity interface, so the custom functions and token translation share one
            // identity. Operators added to the list afterwards receive it only at the next
            // assignment.
            set
            {
                mIdentityProvider = value;

                CustomFunctionOperators.ForEach(c =>
                {
                    if (c is IBacchusIdentityCustomFunctionOperator)
                        ((IBacchusIdentityCustomFunctionOperator)c).IdentityProvider = value;
                });
            }
        }

        #endregion

        #region Initialisation

        /// <summary>
        /// Builds the collection map and the custom function list once per process and registers
        /// the functions with DevExpress.
        /// </summary>
        static ConditionTranslator()
        {
            #region Collection Mappings

            // Keys are "ParentType.ChildType" prefixes of field names, and values are the
            // collection property to query. ToSimpleCriteria sends a field such as
            // "OccurrenceIncident.OccurrenceIncidentStage.Name" to the Stages collection because
            // it starts with a key followed by a dot.
            mCollections = new Dictionary<string, string>
                        {
                            // Occurrence

                            { "Occurrence.OccurrenceAttachment", "Attachments" },
                            { "Occurrence.OccurrenceFolderOccurrence", "OccurrenceFolders" },
                            { "Occurrence.OccurrenceNote", "Notes" },

                            // OccurrenceAttachment
                            
                            { "OccurrenceAttachment.OccurrenceAttachmentItem", "AttachmentItems" },

                            // OccurrenceIncident

                            { "OccurrenceIncident.Occurrence", "Occurrences" },
                            { "OccurrenceIncident.OccurrenceIncidentAttachment", "Attachments" },
                            { "OccurrenceIncident.OccurrenceIncidentClassification", "Classifications" },
                            { "OccurrenceIncident.OccurrenceIncidentCost", "Costs" },
                            { "OccurrenceIncident.OccurrenceIncidentFolderIncident", "OccurrenceIncidentFolders" },
                            { "OccurrenceIncident.OccurrenceIncidentNote", "Notes" },
                            { "OccurrenceIncident.OccurrenceIncidentRiskAssessment", "RiskAssessments" },
                            { "OccurrenceIncident.OccurrenceIncidentStage", "Stages" },

                            // OccurrenceIncidentStage
                            
                            { "OccurrenceIncidentStage.OccurrenceIncidentAction", "Actions" },
                            { "OccurrenceIncidentStage.OccurrenceIncidentFinding", "ObservationFindings" },
                            { "OccurrenceIncidentStage.OccurrenceIncidentNonConformance", "NonConformances" },
                            { "OccurrenceIncidentStage.OccurrenceIncidentStageAttachment", "Attachments" },
                            { "OccurrenceIncidentStage.TeamMember", "TeamMembers" },

                            // OccurrenceIncidentStageAttachment
                            
                            { "OccurrenceIncidentStageAttachment.OccurrenceIncidentStageAttachmentItem", "AttachmentItems" }
                        };

            #endregion

            #region Custom Function Operators

            // The builders below emit custom function nodes that refer to their function only by a
            // name string, such as "DynamicFieldGetValue" or "DynamicFieldExists". The names
            // registered here therefore have to match those strings.
            mCustomFunctionOperators = new List<ICustomFunctionOperator>
                                        {
                                            new CustomSqlFunction(),
                                            new DynamicFieldExistsFunction(),
                                            new DynamicFieldGetValueFunction(),
                                            new DynamicFieldReferenceListWithinFunction(),
                                            new DynamicFieldReferenceListContainingFunction(),
                                            new DynamicFieldReferenceListEqualToFunction(),
                                            new DynamicFieldFixedListContainingFunction(),
                                            new DynamicFieldFixedListEqualToFunction(),
                                            new DynamicFieldReferenceListColumnEqualToFunction(),
                                            new DynamicFieldReferenceListColumnEmptyFunction(),
                                            new DynamicFieldReferenceListColumnContainingFunction(),
                                            new DynamicFieldReferenceListColumnStartingWithFunction(),
                                            new DynamicFieldReferenceListColumnEndingWithFunction(),
                                            new SmartDateFunction(),
                                            new GetCurrentApprovalCycleIDFunction(),
                                            new FullTextContainsFunction(),
                                            new GetCurrentUserIDFunction(),
                                            new GetContainsNonConfidentialKeywordFunction()
                                        };

            // A name that already has a registered function is skipped, so the existing
            // registration stays in place and the same name is never registered twice.
            foreach (ICustomFunctionOperator funcOp in CustomFunctionOperators.Where(funcOp => CriteriaOperator.GetCustomFunction(funcOp.Name) == null))
                CriteriaOperator.RegisterCustomFunction(funcOp);

            #endregion
        }

        #endregion

        /// <summary>
        /// Entry point. A condition that Condition.Null reports as null yields null. The root must
        /// carry LookupValues; ToCopiedCriteria asserts this and spreads the value to every node.
        /// </summary>
        public static CriteriaOperator ToCriteria(this Condition condition, string context)
        {
            if (Condition.Null(condition)) return null;

            // A copy is translated, so the caller's conditions keep their values, types and
            // parents.
            Condition copy = condition.Clone();
            // Set explicitly on the copy because the copied path asserts it and hands it down to
            // every child.
            copy.LookupValues = condition.LookupValues;
            return copy.ToCopiedCriteria(context);
        }

        /// <summary>
        /// Works on conditions that are already copies and mutates them: it sets data types and
        /// LookupValues, rewrites the tree and translates token values. ToCompoundCriteria sends
        /// each child back here, so each child is initialised again at its own level.
        /// </summary>
        private static CriteriaOperator ToCopiedCriteria(this Condition condition, string context)
        {
            if (Condition.Null(condition)) return null;

            // Checked at every level, since children receive LookupValues through InitDataTypes
            // before they come back here.
            Trace.Assert(condition.LookupValues != null, "You must attach an ILookupValues to the root condition");

            // Must run before ConvertInvalidConditions. The metadata corrections there test for
            // DataType.Unknown, so they depend on types already read from metadata.
            InitDataTypes(condition, condition.LookupValues);
            // Returns a new compound for compound input and the same instance for simple input.
            condition = ConvertInvalidConditions(condition);

            SimpleCondition simpleCond = condition as SimpleCondition;
            if (simpleCond != null)
            {
                // Replaces a Me or MyDepartment token in a lookup value with the real id before
                // the criteria are built.
                simpleCond.TranslateConditionValue();
                return ToSimpleCriteria(simpleCond, context);
            }

            CompoundCondition compoundCond = condition as CompoundCondition;
            if (compoundCond != null)
                return ToCompoundCriteria(compoundCond, context);

            // Any other Condition subtype yields no criteria.
            return null;
        }

        /// <summary>
        /// Rebuilds a compound tree, dropping select-all conditions and emptied groups and
        /// repairing simple conditions in place. Simple children are the same objects as in the
        /// input, so their changes land on whatever tree is passed in.
        /// </summary>
        public static Condition ConvertInvalidConditions(Condition condition)
        {
            CompoundCondition compoundCond = condition as CompoundCondition;

            // Base case
            if (compoundCond == null) return condition;

            // Copy the original compound condition and convert the whole tree
            CompoundCondition newCompound;

            // Each type carries the source junction.
            if (compoundCond is Conjunction) newCompound = new Conjunction { Junction = compoundCond.Junction };
            else if (compoundCond is Disjunction) newCompound = new Disjunction { Junction = compoundCond.Junction };
            else newCompound = new CompoundCondition { Junction = compoundCond.Junction };

            foreach (Condition cond in compoundCond.Conditions)
            {
                if (cond is CompoundCondition)
                {
                    Condition convCond = ConvertInvalidConditions(cond);
                    // A nested compound whose text form is empty is left out, so groups with no
                    // surviving members disappear.
                    if (!string.IsNullOrEmpty(convCond.ToString())) newCompound.Add(convCond);
                }
                else
                {
                    // Tokens are translated before the text test, so the text is taken after the
                    // values may have changed.
                    if (cond is SimpleCondition) ((SimpleCondition)cond).TranslateConditionValue();
                    // A condition whose text has whitespace before an asterisk is dropped.
                    if (!Regex.IsMatch(cond.ToString(), SelectAllRegEx))
                    {
                        SimpleCondition simpleCond = cond as SimpleCondition;
                        if (simpleCond == null)
                        {
                            // Condition kinds that are neither simple nor compound are kept
                            // unchanged.
                            newCompound.Add(cond);
                            continue;
                        }

                        // Repairs known malformed codes, field names and types before the
                        // condition joins the new tree.
                        simpleCond.CorrectInvalidMetadata();
                        newCompound.Add(simpleCond);
                    }
                }
            }

            return newCompound;
        }

        /// <summary>
        /// Touches only lookup and hierarchical lookup values, and only the first value. When the
        /// type is still Unknown, it is inferred from the operator and the value.
        /// </summary>
        private static void TranslateConditionValue(this SimpleCondition source)
        {
            if (source.Values.Count == 0) return;

            DataType dataType = source.DataType;
            if (dataType == DataType.Unknown) dataType = source.GetDataType();

            switch (dataType)
            {
                case DataType.Lookup:
                case DataType.HierarchicalLookup:
                    object value = source.Values[0];
                    int id = -1;
                    // A value that parses as an integer is replaced by its translated token. A
                    // null value is replaced by TranslateToken(-1), because id keeps its initial
                    // -1. Non-numeric strings are left alone.
                    if (value == null || int.TryParse(value.ToString(), out id))
                        source.Values[0] = TranslateToken(id);
                    break;
            }
        }

        /// <summary>
        /// Text form of ToCriteria. When no criteria are produced it returns an empty string, not
        /// null.
        /// </summary>
        public static string ToCriteriaString(this Condition condition, string context)
        {
            CriteriaOperator criteria = condition.ToCriteria(context);
            // Compared by reference, so a null criteria maps to string.Empty.
            return ReferenceEquals(criteria, null) ? string.Empty : criteria.ToString();
        }

        /// <summary>
        /// Replaces one trailing occurrence only. For example, "StartDate" with "Date" to
        /// "DateTime" gives "StartDateTime"; a name without the suffix is returned unchanged.
        /// </summary>
        private static string ChangeSuffix(this string s, string oldSuffix, string newSuffix)
        {
            return s.EndsWith(oldSuffix) ? s.Substring(0, s.Length - oldSuffix.Length) + newSuffix : s;
        }

        /// <summary>
        /// Maps the Me and MyDepartment tokens to the current user and department ids. Other values
        /// come back unchanged, and so do all values while no provider is set.
        /// </summary>
        private static int TranslateToken(int token)
        {
            if (IdentityProvider == null) return token;

            switch (token)
            {
                case (int)Token.Me: return IdentityProvider.GetCurrentUserID();
                case (int)Token.MyDepartment: return IdentityProvider.GetCurrentUserDepartmentID();
                default: return token;
            }
        }

        /// <summary>
        /// Copies the condition and removes the first dot-separated segment of its field name, e.g.
        /// "Occurrence.Notes.Text" becomes "Notes.Text". The name needs at least one dot: with a
        /// single segment, Skip(1) leaves nothing and Aggregate throws on the empty sequence.
        /// </summary>
        private static SimpleCondition Crop(this SimpleCondition source)
        {
            SimpleCondition cropped = source.FullClone();
            cropped.FieldName = source.FieldName.Split(new[] { '.' }).Skip(1).Aggregate((s, t) => s + '.' + t);
            return cropped;
        }

        /// <summary>
        /// Makes LIKE wildcards literal by wrapping them in brackets. '[' is replaced first;
        /// replacing it later would escape again the brackets added for '_' and '%'. Example:
        /// "50%_a" becomes "50[%][_]a". Null stays null.
        /// </summary>
        private static string Escape(this string s)
        {
            return s == null ? null : s.Replace("[", "[[]").Replace("_", "[_]").Replace("%", "[%]");
        }

        /// <summary>
        /// Clones the condition and sets the clone's LookupValues to the source's instance, so
        /// metadata queries made on the clone work.
        /// </summary>
        private static SimpleCondition FullClone(this SimpleCondition source)
        {
            SimpleCondition clone = (SimpleCondition)source.Clone();
            clone.LookupValues = source.LookupValues;
            return clone;
        }

        /// <summary>
        /// Finds the lookup helper whose FieldName equals the reference type that metadata names
        /// for this field. SingleOrDefault throws when more than one helper matches, and with no
        /// match the call on the result fails, so exactly one matching helper is required.
        /// </summary>
        private static string GetReferenceListFieldName(this SimpleCondition source)
        {
            string referenceType = source.LookupValues.GetReferenceTypeName(source.FieldName);
            ILookupValueHelper lookupHelper = source.LookupValues.LookupHelpers.SingleOrDefault(h => h.FieldName.Equals(referenceType));

            return lookupHelper.GetReferenceListFieldName();
        }

        /// <summary>
        /// The reference type comes from metadata or, when metadata returns nothing, from the field
        /// name itself (see GetReferenceTypeFromFieldName). A matching helper names the calculated
        /// field; otherwise LookupValues supplies the default name.
        /// </summary>
        private static string GetCalculatedFieldName(this SimpleCondition source)
        {
            Trace.Assert(source.LookupValues != null, "You must attach an ILookupValues to the condition");

            string referenceType = source.LookupValues.GetReferenceTypeName(source.FieldName);
            if (string.IsNullOrEmpty(referenceType))
                referenceType = GetReferenceTypeFromFieldName(source.FieldName);
            
            ILookupValueHelper lookupHelper = source.LookupValues.LookupHelpers.SingleOrDefault(h => h.FieldName.Equals(referenceType));
            if (lookupHelper != null)
                return lookupHelper.GetCalculatedFieldName();
            
            return source.LookupValues.GetCalculatedFieldName();
        }

        /// <summary>
        /// Resolves the helper the same way as GetCalculatedFieldName. A helper receives the whole
        /// condition. The fallback receives the field name and the first value as an item id, or -1
        /// when that value is not an integer. Values[0] must exist.
        /// </summary>
        private static string GetCalculatedPath(this SimpleCondition source)
        {
            Trace.Assert(source.LookupValues != null, "You must attach an ILookupValues to the condition");

            int itemId;
            if (!int.TryParse(source.Values[0].ToString(), out itemId))
                itemId = -1;

            string referenceType = source.LookupValues.GetReferenceTypeName(source.FieldName);
            if (string.IsNullOrEmpty(referenceType))
                referenceType = GetReferenceTypeFromFieldName(source.FieldName);

            ILookupValueHelper lookupHelper = source.LookupValues.LookupHelpers.SingleOrDefault(h => h.FieldName.Equals(referenceType));
            if (lookupHelper != null)
                return lookupHelper.GetCalculatedPath(source);

            return source.LookupValues.GetCalculatedPath(source.FieldName, itemId);
        }

        /// <summary>
        /// Derives a type name from an id field. Example: "Occurrence.OwnerID" loses "ID" to give
        /// "Occurrence.Owner", then loses everything up to the last dot, leaving "Owner". A name
        /// without the "ID" suffix gives an empty string.
        /// </summary>
        public static string GetReferenceTypeFromFieldName(string fieldName)
        {
            string result = string.Empty;

            if (fieldName.EndsWith("ID"))
                result = fieldName.Remove(fieldName.Length - 2, 2);

            if (!string.IsNullOrEmpty(result))
            {
                // LastIndexOf returns -1 when there is no dot, so pos becomes 0 and the name is
                // kept whole.
                int pos = result.LastIndexOf(".", StringComparison.InvariantCulture) + 1;
                if (pos > 0) result = result.Substring(pos, result.Length - pos);
            }

            return result;
        }

        /// <summary>
        /// Infers a type from the operator's arity and the values. Arities other than 1, 2 and 3
        /// give Unknown.
        /// </summary>
        private static DataType GetDataType(this SimpleCondition source)
        {
            switch (Verb.GetArity(source.Code))
            {
                case 1: return source.GetDataTypeMonadic();
                case 2: return source.GetDataTypeDyadic();
                case 3: return source.GetDataTypeTriadic();
                default: return DataType.Unknown;
            }
        }

        /// <summary>
        /// Decided by the runtime type of the first value. Example: Within with the string "12"
        /// gives HierarchicalLookup, and equality with the integer 5 gives Number. Types not listed
        /// here, such as bool or decimal, give Unknown. Values[0] must exist.
        /// </summary>
        private static DataType GetDataTypeDyadic(this SimpleCondition source)
        {
            // Masking off the Match bit lets a negated code be classified like its positive form.
            Operator opLogical = source.Code & ~Operator.Match;

            object firstValue = source.Values[0];

            if (firstValue == null)
                return source.GetDataTypeMonadic();

            if (firstValue is DateTime || firstValue is Period)
                return DataType.Date;

            if (firstValue is string)
            {
                if (opLogical == Operator.Within)
                    return DataType.HierarchicalLookup;

                // Dynamic string column
                if (Regex.IsMatch(source.FieldName, DynamicFieldRegEx))
                    return DataType.Lookup;

                return DataType.String;
            }

            if (firstValue is float || firstValue is double) return DataType.Decimal;

            if (firstValue is int || firstValue is long)
            {
                if (opLogical == Operator.Within)
                    return DataType.HierarchicalLookup;

                return DataType.Number;
            }

            return DataType.Unknown;
        }

        /// <summary>
        /// Only True, Empty and Null are classified; every other monadic operator gives Unknown.
        /// </summary>
        private static DataType GetDataTypeMonadic(this SimpleCondition source)
        {
            Operator opLogical = source.Code & ~Verb.Match;

            switch (opLogical)
            {
                case Operator.True:
                    return DataType.Logical;
                case Operator.Empty:
                case Operator.Null:

                    // Fields that are neither id fields nor dynamic are dates when their target
                    // path ends with DateTime; for example, "Occurrence.ClosedDate" maps to
                    // "ClosedDateTime". The rest of these fields count as attachments. Id fields
                    // and dynamic fields are lookups.
                    if (
                        !source.FieldName.EndsWith("ID") &&
                        !Regex.IsMatch(source.FieldName, DynamicFieldRegEx)
                        )

                        return source.TargetPath().EndsWith("DateTime")
                            ? DataType.Date
                            : DataType.Attachment;

                    return DataType.Lookup;

                default:
                    return DataType.Unknown;
            }
        }

        /// <summary>
        /// Three-value operators are typed exactly like two-value ones, from the first value.
        /// </summary>
        private static DataType GetDataTypeTriadic(this SimpleCondition source)
        {
            return source.GetDataTypeDyadic();
        }

        /// <summary>
        /// Left operand for comparisons. DateDiff fields become a DATEDIFFDAY expression, and other
        /// fields go through the TranslatePath handler. A dynamic path is read with
        /// DynamicFieldGetValue, which receives the path and the SQL type name of the condition's
        /// DataType.
        /// </summary>
        private static CriteriaOperator GetLHS(this SimpleCondition source)
        {
            if (source.FieldName.IsDateDiff())
                return source.GetDateDiffLHS();

            TranslateTargetPathEventArgs args = new TranslateTargetPathEventArgs(source, source.TargetPath());
            OnTranslatingPath(args);
            string targetPath = args.TargetPath;

            // A path with no F+32 hex id is an ordinary property reference.
            if (!targetPath.IsDynamic()) return new OperandProperty(targetPath);

            string dataType = source.DataType.ToSqlDataType();
            return new FunctionOperator(FunctionOperatorType.CustomNonDeterministic,
                                        new OperandValue("DynamicFieldGetValue"),
                                        new ConstantValue(targetPath),
                                        new ConstantValue(dataType));
        }

        /// <summary>
        /// The field name holds '|'-separated parts, and the last two are the start and end fields.
        /// Example: "DATEDIFF(d, {0},{1})|Occurrence.OpenedDate|Occurrence.ClosedDate" gives the
        /// start "Occurrence.OpenedDate" and the end "Occurrence.ClosedDate". With a single part,
        /// both ends are the same field.
        /// </summary>
        private static CriteriaOperator GetDateDiffLHS(this SimpleCondition source)
        {
            string[] fields = source.FieldName.Split('|');
            var dateFields = fields.Skip(Math.Max(0, fields.Count() - 2));

            string start = dateFields.FirstOrDefault();
            string end = dateFields.LastOrDefault();

            // Temporary conditions are created only to reuse TargetPath and the TranslatePath
            // handler for each field.
            SimpleCondition startCondition = new SimpleCondition(start);
            TranslateTargetPathEventArgs args = new TranslateTargetPathEventArgs(startCondition, startCondition.TargetPath());
            OnTranslatingPath(args);
            string startPath = args.TargetPath;

            SimpleCondition endCondition = new SimpleCondition(end);
            TranslateTargetPathEventArgs args2 = new TranslateTargetPathEventArgs(endCondition, endCondition.TargetPath());
            OnTranslatingPath(args2);
            string endPath = args2.TargetPath;

            // The translated paths are spliced into text and parsed, so they must be valid
            // criteria syntax.
            return CriteriaOperator.Parse(string.Format("DATEDIFFDAY({0},{1})", startPath, endPath));
        }

        /// <summary>
        /// Builds the right side of a LIKE or an equality. The Match bit is removed, so a negated
        /// code gives the same pattern as its positive form and the caller applies the negation.
        /// </summary>
        public static CriteriaOperator GetLikeRHS(this Operator code, string value)
        {
            code &= ~Verb.Match;

            switch (code)
            {
                case Operator.EqualTo:
                case Operator.Like:
                case Operator.NotEqualTo:
                    // Equality and explicit Like keep the value as written, so wildcards the user
                    // typed stay active for Like.
                    return value;
            }

            // For the other codes, wildcards in the value are made literal before % is added.
            // Example: Containing with "50%" gives "%50[%]%".
            value = value.Escape();

            switch (code)
            {
                case Operator.StartingWith:
                    return value + "%";
                case Operator.EndingWith:
                    return "%" + value;
                case Operator.Containing:
                    return "%" + value + "%";
                // Any other code gets the escaped value with no wildcards.
                default:
                    return value;
            }
        }

        /// <summary>
        /// Sets LookupValues on every node and sets the type of simple conditions whose type is
        /// Unknown. Names ending in FolderID, ignoring case, become lookups; blank names stay
        /// Unknown; all other names take their type from metadata.
        /// </summary>
        private static void InitDataTypes(this Condition condition, ILookupValues lookupValues)
        {
            SimpleCondition simpleCondition = condition as SimpleCondition;
            if (simpleCondition != null)
            {
                simpleCondition.LookupValues = lookupValues;
                if (simpleCondition.DataType == DataType.Unknown)
                {
                    if (simpleCondition.FieldName.EndsWith("FolderID", StringComparison.InvariantCultureIgnoreCase))
                    {
                        simpleCondition.DataType = DataType.Lookup;
                    }
                    else if (!string.IsNullOrWhiteSpace(simpleCondition.FieldName))
                    {
                        simpleCondition.DataType = simpleCondition.LookupValues.GetDataType(simpleCondition.FieldName);
                    }

                }
            }
            else
            {
                // Anything that is not simple is cast to CompoundCondition, so any other subtype
                // throws InvalidCastException here.
                CompoundCondition compoundCondition = (CompoundCondition)condition;
                compoundCondition.LookupValues = lookupValues;
                foreach (Condition cond in compoundCondition.Conditions)
                    InitDataTypes(cond, compoundCondition.LookupValues);
            }
        }

        /// <summary>
        /// Recognises DateDiff fields by this exact literal prefix, placeholders included.
        /// </summary>
        private static bool IsDateDiff(this string path)
        {
            return path.StartsWith("DATEDIFF(d, {0},{1})|");
        }

        /// <summary>
        /// True when an F and 32 hex digits, in either case, appear anywhere in the path. The
        /// trailing ".*" does not change the result.
        /// </summary>
        private static bool IsDynamic(this string path)
        {
            return Regex.Match(path, @"F[0-9a-f]{32}.*", RegexOptions.IgnoreCase).Success;
        }

        /// <summary>
        /// True only when the whole path is a single F+32 hex id.
        /// </summary>
        private static bool IsDynamicExact(this string path)
        {
            return Regex.Match(path, @"^F[0-9a-f]{32}$", RegexOptions.IgnoreCase).Success;
        }

        /// <summary>
        /// True when at least one more character follows the id, as in a column path after the
        /// dynamic field.
        /// </summary>
        private static bool IsDynamicColumn(this string path)
        {
            return Regex.Match(path, @"F[0-9a-f]{32}.+$", RegexOptions.IgnoreCase).Success;
        }

        /// <summary>
        /// Both bounds are wrapped as constants; only the test expression may be a computed
        /// operand.
        /// </summary>
        private static BetweenOperator NewBetweenOperator(CriteriaOperator opTest, object opBegin, object opEnd)
        {
            return new BetweenOperator
                        {
                            TestExpression = opTest,
                            BeginExpression = new ConstantValue(opBegin),
                            EndExpression = new ConstantValue(opEnd)
                        };
        }

        /// <summary>
        /// The right side is always a constant; the left side can be any operand.
        /// </summary>
        private static BinaryOperator NewBinaryOperator(CriteriaOperator opLeft, BinaryOperatorType opType, object opRight)
        {
            return new BinaryOperator
                        {
                            LeftOperand = opLeft,
                            OperatorType = opType,
                            RightOperand = new ConstantValue(opRight)
                        };
        }

        /// <summary>
        /// Maps a field name to a property path. The first segment is dropped unless it is the only
        /// one. Then, in each segment, a trailing Date becomes DateTime and a trailing ID is
        /// removed, while FolderID is protected by first swapping it to a temporary token.
        /// Examples: "Occurrence.OwnerID" gives "Owner"; "Occurrence.Stage.ID" gives "Stage",
        /// because the bare "ID" segment becomes empty and is dropped; "Occurrence.ParentFolderID"
        /// gives "ParentFolderID".
        /// </summary>
        private static string TargetPath(this SimpleCondition source)
        {
            string contextFieldName = source.FieldName;

            if (string.IsNullOrWhiteSpace(contextFieldName)) return string.Empty;

            // A bare dynamic id is returned as it is, with no segment rewriting.
            if (IsDynamicExact(contextFieldName)) return contextFieldName;

            string targetPath = contextFieldName;
            string[] parts = targetPath.Split(new[] { '.' });

            // The first segment is treated as the root context and left out.
            IEnumerable<string> path = parts.Length == 1 ? parts : parts.Skip(1);

            path = path.Select(s => s.ChangeSuffix("FolderID", "TempToken"))
                       .Select(s => s.ChangeSuffix("Date", "DateTime"))
                       .Select(s => s.ChangeSuffix("ID", string.Empty))
                       .Select(s => s.ChangeSuffix("TempToken", "FolderID"))
                       .Where(s => !string.IsNullOrEmpty(s));

            // If every segment ends up empty, the path is empty.
            return path.Any() ? (path.Aggregate((s, t) => string.Format("{0}{1}{2}", s, '.', t))) : string.Empty;
        }

        /// <summary>
        /// Maps codes to DevExpress comparison types. The four pattern codes all give Like and rely
        /// on GetLikeRHS for the wildcards. Codes not listed, including negated pattern codes, fall
        /// back to Equal, so callers must handle negation themselves.
        /// </summary>
        public static BinaryOperatorType ToBinaryOperatorType(this Operator code)
        {
            switch (code)
            {
                case Operator.EqualTo:
                    return BinaryOperatorType.Equal;

                case Operator.NotEqualTo:
                    return BinaryOperatorType.NotEqual;

                case Operator.LessThan:
                    return BinaryOperatorType.Less;

                case Operator.NotLessThan:
                    return BinaryOperatorType.GreaterOrEqual;

                case Operator.GreaterThan:
                    return BinaryOperatorType.Greater;

                case Operator.NotGreaterThan:
                    return BinaryOperatorType.LessOrEqual;

                case Operator.StartingWith:
                case Operator.EndingWith:
                case Operator.Containing:
                case Operator.Like:
                    return BinaryOperatorType.Like;

                default:
                    return BinaryOperatorType.Equal;
            }
        }

        private static CriteriaOperator ToCompoundCriteria(this CompoundCondition source, string context, bool addContextPrefix = false)
        {
            // Nand and Nor are the And and Or group under Not.
            GroupOperatorType opType = ((source.Junction & ~Junction.Not) == Junction.And)
                                           ? GroupOperatorType.And
                                           : GroupOperatorType.Or;

            GroupOperator criteria = new GroupOperator(opType);
            // Item1 holds the folded collection criteria, and Item2 holds the conditions they
            // cover, which are then pruned from the group.
            Tuple<GroupOperator, List<Condition>> groupedCollectionCriteria = source.ToGroupedCollectionCriteria(context, opType);

            // The folded group is added only when it has operands, so a group with nothing to fold
            // gains no empty member.
            if (groupedCollectionCriteria.Item1.Operands.Any()) criteria.Operands.Add(groupedCollectionCriteria.Item1);
            CompoundCondition prunedSource = source.GetPrunedConditions(groupedCollectionCriteria.Item2);

            criteria.Operands.AddRange(
                prunedSource.Conditions.OfType<Condition>().Select(c =>
                {
                    var simpleCond = c as SimpleCondition;
                    // The prefix is skipped when the name already starts with the context string;
                    // this test does not require a following dot.
                    if (addContextPrefix && simpleCond != null && !simpleCond.FieldName.StartsWith(context))
                    {
                        simpleCond.FieldName = string.Format("{0}.{1}", context, simpleCond.FieldName);
                    }
                    // Each child goes through ToCopiedCriteria, which sets its data types and
                    // corrects its metadata again.
                    return c.ToCopiedCriteria(addContextPrefix ? string.Empty : context);
                }));

            // Wrapping happens after the folded collection criteria were added, so the Not covers
            // them too.
            return (source.Junction & Junction.Not) != 0 ? new NotOperator(criteria) : (CriteriaOperator)criteria;
        }

        /// <summary>
        /// Copies the tree, leaving out the given conditions as found by Contains on the list. A
        /// null or empty list returns the source itself. Nested compounds are pruned recursively.
        /// </summary>
        private static CompoundCondition GetPrunedConditions(this CompoundCondition source, ICollection<Condition> removed)
        {
            if (removed == null || !removed.Any()) return source;

            CompoundCondition pruned = new CompoundCondition {Junction = source.Junction};

            foreach (Condition cond in source.Conditions.OfType<Condition>())
            {
                CompoundCondition cc = cond as CompoundCondition;
                if (cc != null)
                {
                    CompoundCondition nested = cc.GetPrunedConditions(removed);
                    // An unchanged nested compound is added back as is. A nested compound that was
                    // pruned is added if it is non-empty.
                    if (cc.Conditions.Count == nested.Count)
                        pruned.Conditions.Add(cc);

                    else if (nested.Conditions.Count > 0)
                        pruned.Add(nested);

                    continue;
                }

                if (!removed.Contains(cond))
                    pruned.Add(cond);
            }

            // The result is a plain CompoundCondition with the source junction, whatever subtype
            // the source was.
            return pruned;
        }

        /// <summary>
        /// Crops each member, removing its first segment, into a Conjunction that carries the given
        /// junction. The copies keep the group's order.
        /// </summary>
        private static CompoundCondition ToCroppedCompoundCondition(this IEnumerable<SimpleCondition> group, Junction junction)
        {
            Conjunction result = new Conjunction { Junction = junction };

            foreach (SimpleCondition cond in group)
                result.Add(cond.Crop());

            return result;
        }

        /// <summary>
        /// Flattens a group to its simple conditions, pulling in a nested group only when its
        /// junction equals this one. Example: "A and (B and C) and (D or E)" gives A, B and C,
        /// while D and E stay out. Each nested group is flattened the same way before its
        /// conditions are taken.
        /// </summary>
        private static CompoundCondition GetSimpleConditions(this CompoundCondition source)
        {
            CompoundCondition result = new CompoundCondition {Junction = source.Junction};

            source.Conditions.OfType<SimpleCondition>().ForEach(c => result.Add(c));
            source.Conditions.OfType<CompoundCondition>().ForEach(delegate(CompoundCondition c)
                                                                      {
                                                                          var cc = c.GetSimpleConditions();

                                                                          if (cc != null && cc.Junction == result.Junction)
                                                                              cc.Conditions.OfType<SimpleCondition>().ForEach(sc => result.Add(sc));
                                                                      });
            return result;
        }

        /// <summary>
        /// Groups the flattened simple conditions by the part of the field name before the last
        /// dot, and keeps only groups of two or more. Example: "Incident.Costs.Amount" and
        /// "Incident.Costs.Type" share the key "Incident.Costs". Names without a dot share the
        /// empty key.
        /// </summary>
        private static IEnumerable<IGrouping<string, SimpleCondition>> GetGroupableConditions(this CompoundCondition source)
        {
            return source.GetSimpleConditions().Conditions.OfType<SimpleCondition>().GroupBy(c => (!string.IsNullOrEmpty(c.FieldName) && c.FieldName.LastIndexOf('.') >= 0) ? c.FieldName.Substring(0, c.FieldName.LastIndexOf('.')) : string.Empty).Where(g => g.Count() > 1);
        }

        /// <summary>
        /// Folds each group of conditions on one collection into collection criteria, but only when
        /// the TranslateCollection handler marks the args Modified for that path. Empty, not-empty
        /// and multi-term contains tests become operands of their own. If two or more other
        /// conditions remain, they are combined, together with related raw conditions, inside one
        /// ContainsOperator over the collection. Item2 lists every source condition now covered.
        /// </summary>
        private static Tuple<GroupOperator, List<Condition>> ToGroupedCollectionCriteria(this CompoundCondition source, string context, GroupOperatorType opType)
        {
            GroupOperator criteria = new GroupOperator(opType);

            // Remove condition sets where there is more than one condition dealing with the same collection context, e.g. Issue>NonConformance.Subject equal to() "foo", Issue>NonConformance.Summary contains() "bar" etc

            List<Condition> removed = new List<Condition>();

            // ToList fixes the groups before the loop begins adding conditions to the removed
            // list.
            foreach (var group in source.GetGroupableConditions().ToList())
            {
                // A key already qualified with the context is used without it.
                string key = !string.IsNullOrEmpty(context) && group.Key.StartsWith(context + ".") ? group.Key.Substring(context.Length + 1) : group.Key;
                // Example: context "Occurrence" and key "Stages" give
                // "Occurrence.Stages.ConditionTranslatorCollectionCheck", so the handler receives
                // a full member path under the collection.
                string criteriaFieldName = !string.IsNullOrEmpty(context) ? string.Format("{0}.{1}.ConditionTranslatorCollectionCheck", context, key) : string.Format("{0}.ConditionTranslatorCollectionCheck", key);
                var firstCondition = group.First();

                // The first member of the group is passed so the handler has one of the conditions
                // to inspect.
                var args = new TranslateTargetPathEventArgs(firstCondition, criteriaFieldName);

                OnTranslatingCollection(args);

                // With no handler, or when it leaves Modified false, the group is not folded and
                // its conditions are translated one by one later.
                if (args.Modified)
                {
                    string collectionName = args.TargetPath;

                    // Extract the collection into it's own condition

                    CompoundCondition onCollectionCondition = group.ToCroppedCompoundCondition(source.Junction);
                    
                    // Build the collection criteria

                    List<Condition> removedInternal = new List<Condition>();

                    // Check for empty/not empty conditions and translate these

                    foreach (SimpleCondition condition in group)
                    {
                        // An empty test on the collection becomes Count = 0. The condition is
                        // recorded so it stays out of the Contains body and out of the later
                        // translation.
                        if (IsCollectionEmptyCondition(condition))
                        {
                            criteria.Operands.Add(GetEmptyCollectionCriteria(collectionName));
                            removedInternal.Add(condition);
                        }

                        if (IsCollectionNotEmptyCondition(condition))
                        {
                            criteria.Operands.Add(GetNotEmptyCollectionCriteria(collectionName));
                            removedInternal.Add(condition);
                        }

                        // Only the exact Containing code is handled here; a negated contains stays
                        // for the Contains body.
                        if (condition.Code == Operator.Containing)
                        {
                            var operands = condition.GetContainsChildCollectionCriteriaOperands();
                            // With two or more quoted terms, each term gets its own contains on
                            // the collection that compares the cropped member with the term for
                            // equality. A single term, or text without quotes, leaves the
                            // condition for the Contains body.
                            if (operands.Count > 1)
                            {
                                var opResult = new GroupOperator();
                                foreach (var str in operands)
                                {
                                    opResult.Operands.Add(GetCollectionContainsCriteria(collectionName, NewBinaryOperator(condition.Crop().GetLHS(), BinaryOperatorType.Equal, str)));
                                }
                                criteria.Operands.Add(opResult);
                                removedInternal.Add(condition);
                            }
                        }
                    }

                    // If there are other conditions to translate, these can be contained with the collection criteria

                    if (onCollectionCondition.Conditions.Count - removedInternal.Count() <= 1)
                    {
                        removed.AddRange(removedInternal);
                        continue;
                    }

                    // Get any more conditions which are dealing with this collection but not actually part of the criteria set, e.g. Issue>NonConformance.Subject eqaul to "foo" and Issue>NonConformance.Summary contains "bar" and Issue>NonConformance.TermsOfClosure.NonConformance.Subject contains "foobar"

                    IEnumerable<SimpleCondition> rawConditions = source.Conditions.OfType<SimpleCondition>().Where(c =>
                    {
                        return !group.Contains(c) &&
                               !removed.Contains(c) &&
                               !removedInternal.Contains(c) &&
                               c.FieldName.StartsWith(args.OriginalPath.Replace(string.Format("{0}.", context), string.Empty));
                    });

                    foreach (SimpleCondition rawCondition in rawConditions)
                    {
                        onCollectionCondition.Add(rawCondition.Crop());
                        removedInternal.Add(rawCondition);
                    }

                    // Build the dependent subcriteria

                    int dotPos = key.IndexOf('.');
                    // Example: with context "Occurrence" and the fields "Occurrence.Stages.Name"
                    // and "Occurrence.Stages.Code", the key is "Stages" and so is the new context.
                    // The cropped "Stages.Name" already starts with it, and TargetPath later drops
                    // that segment, leaving "Name" inside the Contains on the collection.
                    string newContext = dotPos >= 0 ? key.Substring(0, dotPos) : key;
                    // A Nand or Nor source is negated as a whole, so the collection's own group is plain.
                    CompoundCondition dependentCondition = new CompoundCondition() { Junction = source.Junction & ~Junction.Not };
                    // The first entries are the cropped copies of the group, in order; those already
                    // handled above are left out, the raw conditions after them are kept.
                    onCollectionCondition.Conditions.OfType<SimpleCondition>().Where((c, i) => i >= group.Count() || !removedInternal.Contains(group.ElementAt(i))).ForEach(c => dependentCondition.Conditions.Add(c));
                    // The body uses the same And or Or as the enclosing group.
                    GroupOperator subCriteria = new GroupOperator(opType);
                    // Passing true makes ToCompoundCriteria prefix any field that does not start
                    // with newContext and translate every member with an empty context.
                    subCriteria.Operands.Add(dependentCondition.ToCompoundCriteria(newContext, true));

                    // Build complete criteria

                    criteria.Operands.Add(new ContainsOperator(new OperandProperty(collectionName), subCriteria));

                    // Add original collection criteria to the removed conditions

                    removed.AddRange(group);
                    // Raw conditions moved into the body are added to removed without duplicates.
                    removedInternal.ForEach(c => { if (!removed.Contains(c)) removed.Add(c); });
                }
            }

            return new Tuple<GroupOperator, List<Condition>>(criteria, removed);
        }

        /// <summary>
        /// Builds date criteria in three steps. First, Period values and the Within, UpTo and Since
        /// operators become concrete bounds. Then a value at midnight on an equality, greater-than
        /// or between test is widened to cover the whole day. Finally, the operator maps to a
        /// comparison or a Between. Operators not handled here return null.
        /// </summary>
        private static CriteriaOperator ToDateTimeCriteria(this SimpleCondition source)
        {
            #region Initialisation

            // Works on a copy of the values, so bounds added below do not change the condition.
            ArrayList values = new ArrayList(source.Values);
            // Index of the last value; the rewrites below replace or append bounds there.
            int lastParam = values.Count - 1;
            Operator opCode = source.Code;
            Operator opLogical = opCode & ~Verb.Match;
            // positive is true when the Match bit is absent. Every later ternary picks the
            // positive operator when it is true and the negated one otherwise.
            bool positive = (opLogical == opCode);

            switch (opLogical)
            {
                // Void operators

                case Operator.Empty:
                case Operator.Null:

                    // For dynamic fields, empty means the value read through GetLHS equals the
                    // empty string, not a SQL null.
                    if (IsDynamic(source.TargetPath()))
                        return NewBinaryOperator(source.GetLHS(), positive ? BinaryOperatorType.Equal : BinaryOperatorType.NotEqual, "");

                    NullOperator nullOp = new NullOperator(source.GetLHS());
                    // The negated form uses the library's ! operator on the null test.
                    return (positive) ? (CriteriaOperator)nullOp : !nullOp;

                // Operators with period values
                case Operator.LessThan:
                case Operator.GreaterThan:
                case Operator.Within:
                case Operator.UpTo:
                case Operator.Since:
                    {
                        object value = source.Values[lastParam];
                        bool periodValue = (value is Period);

                        // Less-than and greater-than with a plain date keep that date; only a
                        // Period makes them use a range. Within, UpTo and Since use a range
                        // whatever the value is.
                        if (!periodValue && (opLogical == Operator.LessThan || opLogical == Operator.GreaterThan))
                            break;

                        // For a Period, the range comes from the Period. For any other value it is
                        // today's day, so for Within, UpTo and Since the value itself is not used.
                        var range = GetDateRange(source, periodValue, value);

                        switch (opLogical)
                        {
                            case Operator.Within:
                                // Within becomes Between: the start replaces the value, the end is
                                // appended, and lastParam moves to the end bound.
                                values[lastParam++] = range.Start;
                                values.Add(range.End);
                                opLogical = Operator.Between;
                                break;

                            case Operator.UpTo:
                                // Up to a period means not greater than its end, hence the flipped
                                // sign; the positive form becomes LessOrEqual to the end.
                                values[lastParam] = range.End;
                                opLogical = Operator.GreaterThan;
                                positive = !positive;
                                break;

                            case Operator.Since:
                                // Since a period means not less than its start, which is
                                // GreaterOrEqual to the start.
                                values[lastParam] = range.Start;
                                opLogical = Operator.LessThan;
                                positive = !positive;
                                break;

                            case Operator.LessThan:
                                // Before a period means before its start; after a period, in the
                                // next case, means after its end.
                                values[lastParam] = range.Start;
                                break;

                            case Operator.GreaterThan:
                                values[lastParam] = range.End;
                                break;
                        }

                        break;
                    }
            }

            // While we're here if the criteria matches an exact day, make sure the time components are zero'd

            if (((opLogical & (Operator.EqualTo | Operator.GreaterThan | Operator.Between)) != 0) && (values[lastParam] is DateTime))
            {
                // The enclosing test checks whether opLogical shares any bit with EqualTo,
                // GreaterThan or Between, and only a value exactly at midnight is widened.
                // Example: "equal to day D" gives the values [D, D+1] and And(>= D, < D+1);
                // negated, it gives Or(< D, >= D+1). "Greater than D" becomes >= D+1, and its
                // negation becomes < D+1.
                DateTime nextDay = (DateTime)values[lastParam];
                if (nextDay.TimeOfDay == TimeSpan.Zero)
                {
                    nextDay = nextDay.AddDays(1);
                    if (opLogical == Operator.EqualTo) values.Add(nextDay);
                    else values[lastParam] = nextDay;
                    // Greater-than uses a single bound, which after widening is the next day, at
                    // index 0.
                    if (opLogical == Operator.GreaterThan) return NewBinaryOperator(source.GetLHS(), positive ? BinaryOperatorType.GreaterOrEqual : BinaryOperatorType.Less, values[0]);

                    // Two-bound form for equality and between: the positive form is And(>= first,
                    // < second), and the negated form is Or(< first, >= second).
                    return new GroupOperator(
                        positive ? GroupOperatorType.And : GroupOperatorType.Or,
                                                NewBinaryOperator(source.GetLHS(), positive ? BinaryOperatorType.GreaterOrEqual : BinaryOperatorType.Less, values[0]),
                                                NewBinaryOperator(source.GetLHS(), positive ? BinaryOperatorType.Less : BinaryOperatorType.GreaterOrEqual, values[1])
                                                );
                }
            }

            #endregion

            // Reached when no widening applied, e.g. for values with a time of day or for
            // less-than tests.
            switch (opLogical)
            {
                case Operator.EqualTo:

                    return NewBinaryOperator(
                        source.GetLHS(),
                        positive ? BinaryOperatorType.Equal : BinaryOperatorType.NotEqual,
                        values[0]);

                case Operator.LessThan:

                    return NewBinaryOperator(
                        source.GetLHS(),
                        positive ? BinaryOperatorType.Less : BinaryOperatorType.GreaterOrEqual,
                        values[0]);

                case Operator.GreaterThan:

                    return NewBinaryOperator(
                        source.GetLHS(),
                        positive ? BinaryOperatorType.Greater : BinaryOperatorType.LessOrEqual,
                        values[0]);

                case Operator.Between:

                    CriteriaOperator between = NewBetweenOperator(
                        source.GetLHS(),
                        values[0],
                        values[1]);

                    if (positive) return between;

                    // Applying ! to the between builds its negation.
                    return !(between);
            }

            // Any other operator gives null, so the condition adds no criteria.
            return null;
        }

        /// <summary>
        /// The period kinds InPeriod, PeriodYear and PeriodRange need the configured period values
        /// from metadata; other periods are computed from today alone. A non-period value gives
        /// today's day. DateTime.Now is local time.
        /// </summary>
        private static DateTimeRange GetDateRange(SimpleCondition source, bool periodValue, object value)
        {
            DateTime today = DateTime.Now;
            DateTimeRange range;
            if (periodValue)
            {
                Period p = ((Period)value);
                switch (p.Value)
                {
                    case (int)Periods.InPeriod:
                    case (int)Periods.PeriodYear:
                    case (int)Periods.PeriodRange:
                        range = p.GetDateRange(today, source.LookupValues.GetPeriodValues());
                        break;
                    default:
                        range = p.GetDateRange(today);
                        break;
                }
            }
            else
            {
                range = Period.GetDay(today);
            }

            return range;
        }

        /// <summary>
        /// Lookup fields. Non-dynamic fields compare ids. Dynamic fields are typed from field
        /// metadata: hierarchical fields go to the reference-list functions, and all others go to
        /// the fixed-list functions.
        /// </summary>
        private static CriteriaOperator ToFlatLookupCriteria(this SimpleCondition source)
        {
            if (!IsDynamic(source.TargetPath())) return source.ToNonDynamicFieldFlatLookupCriteria();

            // The field name, not the target path, goes through the TranslateMetadataFieldPath
            // handler, with Crop set to false.
            TranslateTargetPathEventArgs args = new TranslateTargetPathEventArgs(source, source.FieldName, false);
            OnTranslatingFieldPath(args);
            string fieldName = args.TargetPath;

            FieldDataType fieldType = source.LookupValues.GetFieldMetadata(fieldName).FieldDataType;
            switch (fieldType)
            {
                case FieldDataType.HierarchicalField:
                    // DataType is changed on the condition itself, so later steps, including the
                    // SQL type name passed to the functions, see HierarchicalLookup.
                    source.DataType = DataType.HierarchicalLookup;
                    return source.ToDynamicFieldHierLookupCriteria();
            }

            return source.ToDynamicFieldFixedListCriteria();
        }

        /// <summary>
        /// Compares the reference id of an ordinary lookup field. Empty and Null test the path for
        /// null. EqualTo compares ids after translating tokens. Within compares only the given
        /// node's id, without descendants.
        /// </summary>
        private static CriteriaOperator ToNonDynamicFieldFlatLookupCriteria(this SimpleCondition source)
        {
            #region Initialisation

            TranslateTargetPathEventArgs args = new TranslateTargetPathEventArgs(source, source.TargetPath());
            OnTranslatingPath(args);

            string targetPath = args.TargetPath;

            Operator opCode = source.Code;
            Operator opLogical = opCode & ~Operator.Match;
            bool positive = (opLogical == opCode);

            #endregion

            switch (opLogical)
            {
                // Void operators

                case Operator.Empty:
                case Operator.Null:

                    return positive ? (CriteriaOperator)new NullOperator(targetPath) : new NotOperator(new NullOperator(targetPath));

                // Binary operators

                case Operator.EqualTo:

                    {
                        object value = source.Values[0];

                        // Status values are shifted by one before they are compared with
                        // OccurrenceStatus.ID, so the value 2 is compared with ID 3. The value -1
                        // gives 0 and returns null, adding no criteria.
                        if (source.FieldName == "Occurrence.Status")
                        {
                            value = System.Convert.ToInt32(value) + 1;
                            if ((int) value == 0) return null;
                            return NewBinaryOperator(new OperandProperty("OccurrenceStatus.ID"), opCode.ToBinaryOperatorType(), value);
                        }
                        int id;
                        // Integer values pass through TranslateToken, so a Me value is compared
                        // with the current user id. Other values are compared as given.
                        if (int.TryParse(value.ToString(), out id))
                            return NewBinaryOperator(source.GetReferenceOperand(), opCode.ToBinaryOperatorType(), TranslateToken(id));

                        return NewBinaryOperator(source.GetReferenceOperand(), opCode.ToBinaryOperatorType(), value);
                    }

                case Operator.Within:
                    {
                        // No value, or a first value that is not an integer, gives null.
                        if (source.Values.Count == 0) return null;

                        int id;
                        if (!int.TryParse(source.Values[0].ToString(), out id))
                            return null;

                        // The negated form compares with NotEqual.
                        return NewBinaryOperator(source.GetReferenceOperand(), positive ? BinaryOperatorType.Equal : BinaryOperatorType.NotEqual, id);
                    }
            }

            return null;
        }

        /// <summary>
        /// Dynamic fixed-list fields. Empty and Null compare the read value with the empty string.
        /// EqualTo and Containing call the custom functions with the path, the SQL type and the
        /// escaped first value, and NotOperator wraps the negated forms. A first value that is not
        /// a string becomes null through the as cast.
        /// </summary>
        private static CriteriaOperator ToDynamicFieldFixedListCriteria(this SimpleCondition source)
        {
            #region Initialisation

            TranslateTargetPathEventArgs args = new TranslateTargetPathEventArgs(source, source.TargetPath());
            OnTranslatingPath(args);

            string targetPath = args.TargetPath;

            Operator opCode = source.Code;
            Operator opLogical = opCode & ~Operator.Match;
            bool positive = (opLogical == opCode);

            #endregion

            switch (opLogical)
            {
                // Void operators

                case Operator.Empty:
                case Operator.Null:
                    return NewBinaryOperator(
                        source.GetLHS(),
                        positive ? BinaryOperatorType.Equal : BinaryOperatorType.NotEqual,
                        "");

                case Operator.EqualTo:
                    CriteriaOperator equalTo = new FunctionOperator(FunctionOperatorType.CustomNonDeterministic,
                                                                new OperandValue("DynamicFieldFixedListEqualTo"),
                                                                new ConstantValue(targetPath),
                                                                new ConstantValue(source.DataType.ToSqlDataType()),
                                                                new ConstantValue((source.Values[0] as string).Escape()));
                    return positive ? equalTo : new NotOperator(equalTo);

                case Operator.Containing:
                    CriteriaOperator containing = new FunctionOperator(FunctionOperatorType.CustomNonDeterministic,
                                                                   new OperandValue("DynamicFieldFixedListContaining"),
                                                                   new ConstantValue(targetPath),
                                                                   new ConstantValue(source.DataType.ToSqlDataType()),
                                                                   new ConstantValue((source.Values[0] as string).Escape()));
                    return positive ? containing : new NotOperator(containing);
            }

            return null;
        }

        /// <summary>
        /// Dynamic paths use the reference-list functions; other paths use id and path comparisons.
        /// </summary>
        private static CriteriaOperator ToHierLookupCriteria(this SimpleCondition source)
        {
            if (!IsDynamic(source.TargetPath())) return source.ToNonDynamicFieldHierLookupCriteria();

            return source.ToDynamicFieldHierLookupCriteria();
        }

        /// <summary>
        /// Empty and Null parse a null test from text. EqualTo compares the reference id, using -1
        /// when the value is not an integer. Within matches the node and its descendants through
        /// GetHierarchicalOperator.
        /// </summary>
        private static CriteriaOperator ToNonDynamicFieldHierLookupCriteria(this SimpleCondition source)
        {
            #region Initialisation

            TranslateTargetPathEventArgs args = new TranslateTargetPathEventArgs(source, source.TargetPath());
            OnTranslatingPath(args);

            string targetPath = args.TargetPath;

            Operator opCode = source.Code;
            Operator opLogical = opCode & ~Operator.Match;
            bool invertCriteria = !(opLogical == opCode);

            #endregion

            switch (opLogical)
            {
                // Void operators

                case Operator.Empty:
                case Operator.Null:
                    // The path is parsed as text, so it must be valid criteria syntax.
                    return CriteriaOperator.Parse(targetPath + (invertCriteria ? " is not null" : " is null"));

                // Binary operators

                case Operator.EqualTo:

                    int id;
                    if (!int.TryParse(source.Values[0].ToString(), out id))
                        id = -1;

                    return NewBinaryOperator(source.GetReferenceOperand(), opCode.ToBinaryOperatorType(), id);

                case Operator.Within:

                    return source.GetHierarchicalOperator(invertCriteria);
            }

            return null;
        }

        /// <summary>
        /// Matches an item and everything beneath it. When the field name carries a list id such as
        /// "/7", a check that the list's ID equals 7 is added. Returns null when the first value is
        /// not an integer.
        /// </summary>
        private static CriteriaOperator GetHierarchicalOperator(this SimpleCondition source, bool invertCriteria)
        {
            TranslateTargetPathEventArgs args = new TranslateTargetPathEventArgs(source, source.TargetPath());
            OnTranslatingPath(args);

            string targetPath = args.TargetPath;
            List<CriteriaOperator> criteria = new List<CriteriaOperator>();

            // Extract the userdefined list id from the fieldname and enforce an additional [listname].ID = x check 
            Match listIdMatch = Regex.Match(source.FieldName, UserDefinedListIdRegEx);
            // The list id is read from the field name, not from the value.
            if (listIdMatch.Success)
            {
                string refListName = source.GetReferenceListFieldName();

                int listId;
                // A slash with no digits fails to parse, and listId stays 0.
                int.TryParse(listIdMatch.Value.Replace("/", string.Empty), out listId);
                criteria.Add(new BinaryOperator(new OperandProperty(
                    string.Format("{0}.{1}.ID", targetPath, refListName)), listId, BinaryOperatorType.Equal));
            }

            int id;
            if (!int.TryParse(source.Values[0].ToString(), out id))
                id = -1;

            // This null return also discards any list check built above.
            if (id == -1) return null;

            BinaryOperator isNode = new BinaryOperator(source.GetReferenceOperand(),
                id,
                BinaryOperatorType.Equal);

            // A descendant is an item whose calculated path, read through the field the helper
            // names, starts with this item's escaped path followed by a backslash and any
            // remainder. The node itself is matched by isNode.
            BinaryOperator isDescendant = new BinaryOperator(
                new OperandProperty(string.Format("{0}.{1}", targetPath, source.GetCalculatedFieldName())),
                source.GetCalculatedPath().Escape() + "\\%",
                BinaryOperatorType.Like);

            criteria.Add(new GroupOperator(GroupOperatorType.Or, isNode, isDescendant));

            // With no list check the single group is negated whole. Otherwise the parts are joined
            // with And; negated, each part is negated and the parts are joined with Or.
            if (criteria.Count == 1)
                return invertCriteria ? new NotOperator(criteria[0]) : criteria[0];

            GroupOperator groupedResult = new GroupOperator { OperatorType = invertCriteria ? GroupOperatorType.Or : GroupOperatorType.And };
            criteria.ForEach(c => groupedResult.Operands.Add((invertCriteria) ? new UnaryOperator(UnaryOperatorType.Not, c) : c));

            return groupedResult;
        }

        /// <summary>
        /// Points the comparison at the referenced object's ID. Example: "Owner" becomes
        /// "Owner.ID". Paths that already end in "ID", FolderID included, are used as they are.
        /// </summary>
        private static OperandProperty GetReferenceOperand(this SimpleCondition condition)
        {
            TranslateTargetPathEventArgs args = new TranslateTargetPathEventArgs(condition, condition.TargetPath());
            OnTranslatingPath(args);
            string targetPath = args.TargetPath;

            return new OperandProperty(
                   targetPath.EndsWith("FolderID") ?
                   targetPath :
                   targetPath.EndsWith("ID") ? targetPath : targetPath + ".ID");
        }

        /// <summary>
        /// Dynamic reference-list fields. Empty compares the read value with the text "-1".
        /// EqualTo, Within and Containing call custom functions with the reference type name from
        /// metadata, the path, the SQL type and the raw first value. Null is not listed and gives
        /// null.
        /// </summary>
        private static CriteriaOperator ToDynamicFieldHierLookupCriteria(this SimpleCondition source)
        {
            #region Initialisation

            TranslateTargetPathEventArgs args = new TranslateTargetPathEventArgs(source, source.TargetPath());
            OnTranslatingPath(args);

            string targetPath = args.TargetPath;

            Operator opCode = source.Code;
            Operator opLogical = opCode & ~Operator.Match;
            bool positive = (opLogical == opCode);

            #endregion

            switch (opLogical)
            {
                // Void operators

                case Operator.Empty:

                    // The negated Empty compares with NotEqual "-1".
                    return NewBinaryOperator(source.GetLHS(), positive ? BinaryOperatorType.Equal : BinaryOperatorType.NotEqual, "-1");

                case Operator.EqualTo:

                    CriteriaOperator equalTo = new FunctionOperator(FunctionOperatorType.CustomNonDeterministic,
                                                                new OperandValue("DynamicFieldReferenceListEqualTo"),
                                                                new ConstantValue(source.LookupValues.GetReferenceTypeName(source.FieldName)),
                                                                new ConstantValue(targetPath),
                                                                new ConstantValue(source.DataType.ToSqlDataType()),
                                                                new ConstantValue(source.Values[0]));

                    return positive ? equalTo : new NotOperator(equalTo);

                case Operator.Within:

                    CriteriaOperator within = new FunctionOperator(FunctionOperatorType.CustomNonDeterministic,
                                                                new OperandValue("DynamicFieldReferenceListWithin"),
                                                                new ConstantValue(source.LookupValues.GetReferenceTypeName(source.FieldName)),
                                                                new ConstantValue(targetPath),
                                                                new ConstantValue(source.DataType.ToSqlDataType()),
                                                                new ConstantValue(source.Values[0]));

                    return positive ? within : new NotOperator(within);

                case Operator.Containing:

                    CriteriaOperator containing = new FunctionOperator(FunctionOperatorType.CustomNonDeterministic,
                                                                   new OperandValue("DynamicFieldReferenceListContaining"),
                                                                   new ConstantValue(source.LookupValues.GetReferenceTypeName(source.FieldName)),
                                                                   new ConstantValue(targetPath),
                                                                   new ConstantValue(source.DataType.ToSqlDataType()),
                                                                   new ConstantValue(source.Values[0]));

                    return positive ? containing : new NotOperator(containing);
            }

            return null;
        }

        /// <summary>
        /// Columns of dynamic reference lists; ToStringCriteria sends here paths that continue past
        /// the id. Each pattern operator calls its own custom function with the raw first value,
        /// and no escaping or wildcards are added here.
        /// </summary>
        private static CriteriaOperator ToDynamicFieldColumnLookupCriteria(this SimpleCondition source)
        {
            #region Initialisation

            TranslateTargetPathEventArgs args = new TranslateTargetPathEventArgs(source, source.TargetPath());
            OnTranslatingPath(args);

            string targetPath = args.TargetPath;

            Operator opCode = source.Code;
            Operator opLogical = opCode & ~Operator.Match;
            bool positive = (opLogical == opCode);

            #endregion

            switch (opLogical)
            {
                case Operator.EqualTo:

                    CriteriaOperator equalTo = new FunctionOperator(FunctionOperatorType.CustomNonDeterministic,
                                                                new OperandValue("DynamicFieldReferenceListColumnEqualTo"),
                                                                new ConstantValue(source.LookupValues.GetReferenceTypeName(source.FieldName)),
                                                                new ConstantValue(targetPath),
                                                                new ConstantValue(source.DataType.ToSqlDataType()),
                                                                new ConstantValue(source.Values[0]));

                    return positive ? equalTo : new NotOperator(equalTo);

                case Operator.Containing:

                    CriteriaOperator containing = new FunctionOperator(FunctionOperatorType.CustomNonDeterministic,
                                                                   new OperandValue("DynamicFieldReferenceListColumnContaining"),
                                                                   new ConstantValue(source.LookupValues.GetReferenceTypeName(source.FieldName)),
                                                                   new ConstantValue(targetPath),
                                                                   new ConstantValue(source.DataType.ToSqlDataType()),
                                                                   new ConstantValue(source.Values[0]));

                    return positive ? containing : new NotOperator(containing);

                case Operator.StartingWith:

                    CriteriaOperator startingWith = new FunctionOperator(FunctionOperatorType.CustomNonDeterministic,
                                                                   new OperandValue("DynamicFieldReferenceListColumnStartingWith"),
                                                                   new ConstantValue(source.LookupValues.GetReferenceTypeName(source.FieldName)),
                                                                   new ConstantValue(targetPath),
                                                                   new ConstantValue(source.DataType.ToSqlDataType()),
                                                                   new ConstantValue(source.Values[0]));

                    return positive ? startingWith : new NotOperator(startingWith);

                case Operator.EndingWith:

                    CriteriaOperator endingWith = new FunctionOperator(FunctionOperatorType.CustomNonDeterministic,
                                                                   new OperandValue("DynamicFieldReferenceListColumnEndingWith"),
                                                                   new ConstantValue(source.LookupValues.GetReferenceTypeName(source.FieldName)),
                                                                   new ConstantValue(targetPath),
                                                                   new ConstantValue(source.DataType.ToSqlDataType()),
                                                                   new ConstantValue(source.Values[0]));

                    return positive ? endingWith : new NotOperator(endingWith);

                case Operator.Empty:

                    // Unlike the other cases, negation is passed to the function as a flag instead
                    // of being wrapped in NotOperator.
                    return new FunctionOperator(FunctionOperatorType.CustomNonDeterministic,
                                                                   new OperandValue("DynamicFieldReferenceListColumnEmpty"),
                                                                   new ConstantValue(source.LookupValues.GetReferenceTypeName(source.FieldName)),
                                                                   new ConstantValue(targetPath),
                                                                   new ConstantValue(source.DataType.ToSqlDataType()),
                                                                   new ConstantValue(positive));
            }

            return null;
        }

        /// <summary>
        /// Booleans and attachments. Equality or inequality with a boolean value is first rewritten
        /// to True or False on a clone; any other operator with a boolean value throws
        /// NotSupportedException.
        /// </summary>
        private static CriteriaOperator ToLogicalCriteria(this SimpleCondition source)
        {
            #region Initialisation

            Operator opCode = source.Code;
            bool value;

            // The rewrite happens only when there is exactly one value and its text parses as true
            // or false; otherwise the code is used as it is.
            if (source.Values.Count == 1 && bool.TryParse(source.GetValue(0).ToString(), out value))
            {
                switch (opCode)
                {
                    case Operator.EqualTo:
                        // Example: "equal to false" becomes False, and so does "not equal to
                        // true".
                        opCode = value ? Operator.True : Operator.False;
                        break;

                    case Operator.NotEqualTo:
                        opCode = value ? Operator.False : Operator.True;
                        break;

                    default:
                        throw new NotSupportedException();
                }

                // The clone is changed so the caller's condition keeps its code.
                SimpleCondition clone = source.FullClone();
                clone.Code = opCode;
                source = clone;
            }

            Operator opLogical = opCode & ~Operator.Match;
            bool positive = (opLogical == opCode);

            TranslateTargetPathEventArgs args = new TranslateTargetPathEventArgs(source, source.TargetPath());
            OnTranslatingPath(args);

            string targetPath = args.TargetPath;

            #endregion

            // The switch uses the full code, so positive and negated codes each have their own
            // case.
            switch (opCode)
            {
                case Operator.Empty:
                case Operator.Null:
                    return new NullOperator(targetPath);

                case Operator.NotEmpty:
                case Operator.NotNull:
                    return new NotOperator(new NullOperator(targetPath));

                case Operator.True:
                case Operator.False:
                    // The comparison is with false rather than true: the positive form is "not
                    // equal to false" and the negated form is "equal to false".
                    return NewBinaryOperator(source.GetLHS(),
                                             positive ? BinaryOperatorType.NotEqual : BinaryOperatorType.Equal, false);
            }

            return null;
        }

        /// <summary>
        /// Numbers. Between and its negation give a between test, and Containing tests bits. Every
        /// other code maps straight to a comparison with the first value.
        /// </summary>
        private static CriteriaOperator ToNumericCriteria(this SimpleCondition source)
        {
            #region Initialisation

            Operator opCode = source.Code;
            IList values = source.Values;

            #endregion

            switch (opCode & ~Operator.Match)
            {
                case Operator.Between:
                    CriteriaOperator between = NewBetweenOperator(source.GetLHS(), values[0], values[1]);
                    // Only the exact Between code is positive; the Match-flagged form is wrapped
                    // in NotOperator.
                    if (opCode == Operator.Between) return between;
                    return new NotOperator(between);

                case Operator.Containing:
                    // Bit test (field & value) != 0. Example: field 6 with value 4 gives 4, which
                    // matches, while value 1 gives 0, which does not. The negated form tests for 0
                    // instead.
                    return NewBinaryOperator(
                        NewBinaryOperator(
                        source.GetLHS(), BinaryOperatorType.BitwiseAnd,
                        values[0]
                        ), opCode == Operator.Containing ? BinaryOperatorType.NotEqual : BinaryOperatorType.Equal, 0);
            }

            // Codes with no mapping fall back to Equal in ToBinaryOperatorType.
            return NewBinaryOperator(source.GetLHS(), opCode.ToBinaryOperatorType(), values[0]);
        }

        /// <summary>
        /// The collection has no items: the Count aggregate on collectionName equals 0.
        /// </summary>
        private static CriteriaOperator GetEmptyCollectionCriteria(string collectionName)
        {
            return new BinaryOperator(new AggregateOperand(collectionName, Aggregate.Count), new OperandValue(0), BinaryOperatorType.Equal);
        }

        /// <summary>
        /// The collection has at least one item: the Count aggregate is greater than 0.
        /// </summary>
        private static CriteriaOperator GetNotEmptyCollectionCriteria(string collectionName)
        {
            return new BinaryOperator(new AggregateOperand(collectionName, Aggregate.Count), new OperandValue(0), BinaryOperatorType.Greater);
        }

        /// <summary>
        /// Values[0] must exist; its text form is searched.
        /// </summary>
        private static List<string> GetContainsChildCollectionCriteriaOperands(this SimpleCondition source)
        {
            // Only the double-quoted terms are taken. For example, "a" "b" gives [a, b]. Two or
            // more terms are needed to form one collection condition per term.
            return Regex.Matches(source.Values[0].ToString(), ContainsChildCollectionCriteriaRegex).Cast<Match>().Select(m => m.Value.Replace("\"", string.Empty)).ToList();
        }

        /// <summary>
        /// The nested criteria are evaluated against each item of the collection, and the operator
        /// holds when any item matches.
        /// </summary>
        private static CriteriaOperator GetCollectionContainsCriteria(string collectionName, CriteriaOperator nestedCriteria)
        {
            return new ContainsOperator(new OperandProperty(collectionName), nestedCriteria);
        }

        /// <summary>
        /// Builds collection criteria for one condition. Empty and not-empty tests become counts,
        /// and a contains with several quoted terms becomes one existence test per term. Any other
        /// quantifier than All becomes a single existence test; All becomes "has items and none
        /// fail".
        /// </summary>
        private static CriteriaOperator GetCollectionCriteria
            (SimpleCondition source, string collectionName)
        {
            // Start with checks for empty/not empty check

            if (IsCollectionEmptyCondition(source))
                return GetEmptyCollectionCriteria(collectionName);

            if (IsCollectionNotEmptyCondition(source))
                return GetNotEmptyCollectionCriteria(collectionName);

            if (source.Code == Operator.Containing)
            {
                var operands = source.GetContainsChildCollectionCriteriaOperands();
                if (operands.Count > 1)
                {
                    var opResult = new GroupOperator();
                    foreach (var str in operands)
                    {
                        // Each term is compared for equality, so a term must match the whole
                        // value.
                        opResult.Operands.Add(GetCollectionContainsCriteria(collectionName, NewBinaryOperator(source.GetLHS(), BinaryOperatorType.Equal, str)));
                    }
                    return opResult;
                }
            }

            // Here we go, handle subcriteria

            if (source.Quantifier != Quantifier.All)
                return GetCollectionContainsCriteria(collectionName, source.ToSimpleCriteria(string.Empty));

            // Trickier.. 'Not all' is counter intuitive, as the we are effectively checking that ‘any’ item in the collection does not meet the criteria.  Hence a condition that reads ‘all issues where issue.actions <>all x>y> becomes ‘all issues where issue.actions does not exist where x>y’. What we actually want is all items in the collection that do match the original criteria, so we invert the original condition for the does not exist check 

            bool compoundCriteria;
            // When the inner criteria reach into a nested collection, they are not negated and
            // their count must be above 0. Otherwise the inner test is negated and must match no
            // item. Example: all Actions with Cost > 5 gives Actions.Count > 0 and a count of
            // Actions where not (Cost > 5) equal to 0.
            CriteriaOperator opAggregate = source.ToSimpleCriteria(string.Empty, out compoundCriteria);

            BinaryOperatorType countComparison = BinaryOperatorType.Greater;

            if (!compoundCriteria)
            {
                opAggregate = !(opAggregate);
                countComparison = BinaryOperatorType.Equal;
            }

            BinaryOperator opDoesNotExist = new BinaryOperator(new AggregateOperand(
                                                                   collectionName,
                                                                   Aggregate.Count, opAggregate),
                                                               new OperandValue(0),
                                                               countComparison);

            // Built with the params constructor, so both parts are joined in one And group.
            return new GroupOperator(GetNotEmptyCollectionCriteria(collectionName), opDoesNotExist);
        }

        private static CriteriaOperator ToSimpleCriteria(this SimpleCondition source, string context)
        {
            bool hasCollection;
            return ToSimpleCriteria(source, context, out hasCollection);
        }

        /// <summary>
        /// Main dispatcher for simple conditions. It tries collection handling first, then the
        /// builder chosen by data type, then the dynamic-field existence wrapper. hasCollection
        /// reports whether the condition became collection criteria, which GetCollectionCriteria
        /// uses for All.
        /// </summary>
        private static CriteriaOperator ToSimpleCriteria(this SimpleCondition source, string context, out bool hasCollection)
        {
            hasCollection = false;

            #region Dev Warnings

            if (Condition.Null(source))
                return null;

            // XmlFieldExists, in either form, yields no criteria.
            if ((source.Code & ~Operator.Match) == Operator.XmlFieldExists)
                return null;

            #endregion

            #region Collections

            bool cropCollection = true;
            string contextFieldName = source.FieldName;

            // When the name already starts with the context, the collection step below crops its
            // first segment; a name prefixed here keeps its own first segment.
            if (!string.IsNullOrEmpty(context) && !contextFieldName.StartsWith(context + "."))
            {
                contextFieldName = context + "." + contextFieldName;
                cropCollection = false;
            }

            // List ids such as "/7" are removed before collection matching, so they do not disturb
            // the prefix test.
            contextFieldName = contextFieldName.StripAnalysisListIdPostfix();

            TranslateTargetPathEventArgs args = new TranslateTargetPathEventArgs(source, contextFieldName,
                                                                                 cropCollection);
            // The handler may map the path to a collection and decide, through Crop, whether the
            // first segment is removed.
            OnTranslatingCollection(args);

            if (args.Modified)
            {
                hasCollection = true;
                return GetCollectionCriteria(args.Crop ? source.Crop() : source, args.TargetPath);
            }

            // Falls back to the static map, where the first key, in enumeration order, that is
            // followed by a dot in the name wins. Example:
            // "OccurrenceIncident.OccurrenceIncidentCost.Amount" goes to Costs with the cropped
            // field "OccurrenceIncidentCost.Amount".
            foreach (string collectionName in mCollections.Where(pair => contextFieldName.StartsWith(pair.Key + '.')).Select(pair => pair.Value))
            {
                hasCollection = true;
                return GetCollectionCriteria(cropCollection ? source.Crop() : source, collectionName);
            }

            #endregion

            #region Operator Mappings

            CriteriaOperator criteria;

            // The stored type wins; only Unknown triggers inference.
            switch (source.DataType != DataType.Unknown ? source.DataType : source.GetDataType())
            {
                case DataType.Attachment:
                case DataType.Logical:
                    criteria = source.ToLogicalCriteria();
                    break;

                case DataType.Number:
                case DataType.Decimal:
                case DataType.Money:
                    criteria = source.ToNumericCriteria();
                    break;

                case DataType.String:
                case DataType.Text:
                    criteria = source.ToStringCriteria();
                    break;

                case DataType.Date:
                    criteria = source.ToDateTimeCriteria();
                    break;

                case DataType.Lookup:
                case DataType.LongLookup:
                    criteria = source.ToFlatLookupCriteria();
                    break;

                case DataType.HierarchicalLookup:
                    criteria = source.ToHierLookupCriteria();
                    break;

                default:
                    // Unknown and unlisted types become a CustomSql call whose argument is the
                    // field name.
                    criteria = new FunctionOperator(FunctionOperatorType.CustomNonDeterministic, new OperandValue("CustomSql"), new ConstantValue(source.FieldName));
                    break;
            }

            #endregion

            // Handle join table criteria

            string targetPath = source.TargetPath();

            // On a dynamic path the criteria are joined with a DynamicFieldExists test: a positive
            // test is ANDed with it, and a negated test is ORed with its negation, so items
            // lacking the field also match. Empty reverses this choice.
            if (targetPath.IsDynamic())
            {
                args = new TranslateTargetPathEventArgs(source, targetPath, false);
                OnTranslatingPath(args);
                targetPath = args.TargetPath;

                Operator opCode = source.Code;
                Operator opLogical = opCode & ~Operator.Match;
                bool positive = (opLogical == opCode);

                CriteriaOperator joinClause = new FunctionOperator(FunctionOperatorType.CustomNonDeterministic,
                                                                    new OperandValue("DynamicFieldExists"),
                                                                    new ConstantValue(targetPath));

                // Example: a plain Empty becomes Or(not exists, criteria).
                if (opLogical == Operator.Empty) positive = !positive;

                GroupOperatorType opType;
                if (positive) opType = GroupOperatorType.And;
                else
                {
                    opType = GroupOperatorType.Or;
                    joinClause = new NotOperator(joinClause);
                }

                // When the builder returned null, only the existence test remains.
                if (!ReferenceEquals(criteria, null)) return new GroupOperator(opType, joinClause, criteria);
                else return joinClause;
            }
            return criteria;
        }

        /// <summary>
        /// Removes every match of the list-id pattern; e.g. "Occurrence.LocationID/7" gives
        /// "Occurrence.LocationID".
        /// </summary>
        private static string StripAnalysisListIdPostfix(this string contextFieldName)
        {
            return Regex.Replace(contextFieldName, UserDefinedListIdRegEx, match => string.Empty);
        }

        /// <summary>
        /// SQL type names passed to the custom functions. Lookup kinds and unlisted types use
        /// nvarchar(max).
        /// </summary>
        private static string ToSqlDataType(this DataType dataType)
        {
            switch (dataType)
            {
                case DataType.Logical:
                    return "bit";
                case DataType.Number:
                    return "bigint";
                case DataType.Decimal:
                    return "float";
                case DataType.Money:
                    return "money";
                case DataType.Date:
                    return "datetime";
                case DataType.String:
                    return "nvarchar(max)";
                case DataType.Text:
                    return "ntext";
                case DataType.Lookup:
                case DataType.HierarchicalLookup:
                case DataType.LongLookup:
                    return "nvarchar(max)";
                case DataType.Attachment:
                    return "image";
                default:
                    return "nvarchar(max)";
            }
        }

        /// <summary>
        /// Removes a single trailing dot only.
        /// </summary>
        private static void StripInvalidEnding(this SimpleCondition source)
        {
            if (source.FieldName.EndsWith("."))
                source.FieldName = source.FieldName.Substring(0, source.FieldName.Length - 1);
        }

        /// <summary>
        /// Re-infers the type from the operator and the values, overwriting any type already set.
        /// </summary>
        private static void RefreshDataType(this SimpleCondition source)
        {
            source.DataType = source.GetDataType();
        }

        /// <summary>
        /// Strings. A path that continues past a dynamic id is a reference-list column. A negated
        /// code is built as its positive form under NotOperator. Otherwise, the CustomiseCriteria
        /// handler may replace the whole expression or only the right side, and Containing splits
        /// the text into terms, each with its own LIKE.
        /// </summary>
        private static CriteriaOperator ToStringCriteria(this SimpleCondition source)
        {
            string fieldName = source.TargetPath();

            if (IsDynamicColumn(fieldName)) return source.ToDynamicFieldColumnLookupCriteria();

            Operator opCode = source.Code;

            switch (opCode)
            {
                case Operator.NotStartingWith:
                case Operator.NotEndingWith:
                case Operator.NotContaining:
                case Operator.NotLike:
                case Operator.NotEmpty:
                case Operator.NotNull:

                    // The clone keeps the caller's code intact. For example, NotContaining becomes
                    // Containing here, and the result is wrapped in Not.
                    SimpleCondition positiveForm = source.FullClone();
                    positiveForm.Code &= ~Operator.Match;
                    return new NotOperator(positiveForm.ToStringCriteria());
            }

            // With no values the value is an empty string, so a comparison with "" is still built.
            object firstValue = (source.Values != null && source.Values.Count > 0) ? source.Values[0] : string.Empty;

            if (firstValue != null)
            {
                // Let any useful tokens have first dibs
                CustomCriteriaEventArgs args = new CustomCriteriaEventArgs(source);
                OnCustomiseCriteria(args);
                if (!ReferenceEquals(null, args.Criteria) && args.ReplaceWholeExpression)
                    return args.Criteria;

                // A handler result with ReplaceWholeExpression false becomes the right side;
                // otherwise ?? falls back to the pattern from GetLikeRHS.
                CriteriaOperator likeRHS = args.Criteria ?? opCode.GetLikeRHS(firstValue.ToString());

                // Only the exact Containing code splits into terms; every other code builds one
                // comparison using the source's code.
                if (opCode != Operator.Containing)
                    return new BinaryOperator(source.GetLHS(), likeRHS, source.Code.ToBinaryOperatorType());

                // Have the 'contains' operator search the database for each search term matching the result in any one position
                List<string> values = Regex.Matches(firstValue.ToString(), ContainsWithQuotesRegex).Cast<Match>().Select(m => m.Value.Replace("\"", string.Empty)).ToList();

                GroupOperator containingCriteria = new GroupOperator();
                // Example: fire "smoke alarm" gives LIKE %fire% and LIKE %smoke alarm%, collected
                // in a GroupOperator of its default type. A right side from the handler is not
                // used here.
                foreach (string value in values)
                {
                    BinaryOperator bin = new BinaryOperator(source.GetLHS(), opCode.GetLikeRHS(value),
                                                                     source.Code.ToBinaryOperatorType());
                    containingCriteria.Operands.Add(bin);
                }

                return containingCriteria;
            }
            
            // The handler is only consulted for non-null values. A null value with EqualTo or
            // NotEqualTo becomes a null test, and a null value with any other code throws
            // NotSupportedException.
            if (firstValue == null && opCode == Operator.EqualTo)
                return new NullOperator(source.GetLHS());

            if (firstValue == null && opCode == Operator.NotEqualTo)
                return new NotOperator(new NullOperator(source.GetLHS()));

            throw new NotSupportedException();
        }

        #region CollectionCheck helper funcs

        /// <summary>
        /// Predicates used by CorrectInvalidMetadata. This one matches an untyped equality on an
        /// ".ID" field whose single value is a Field with a Format starting "dbo."; such a
        /// condition is then typed as String.
        /// </summary>
        private static Func<SimpleCondition, bool> IsSqlFunction
        {
            get
            {
                return simpleCond => simpleCond.DataType == DataType.Unknown
                    && simpleCond.Code == Operator.EqualTo
                    && simpleCond.FieldName.EndsWith(".ID")
                    && simpleCond.Values.Count == 1
                    && simpleCond.Values[0] is Field
                    && ((Field)simpleCond.Values[0]).Format.StartsWith("dbo.");
            }
        }

        /// <summary>
        /// Untyped non-id fields with a dynamic id inside the name; these are then treated as
        /// strings.
        /// </summary>
        private static Func<SimpleCondition, bool> DynamicFieldRefProperty
        {
            get
            {
                return c =>
                !c.FieldName.EndsWith(".ID") && c.DataType == DataType.Unknown && Regex.IsMatch(c.FieldName, ContainsDynamicFieldRegEx);
            }
        }

        /// <summary>
        /// A condition whose text ends in " not empty" but whose code is NotNull; its code is then
        /// set to NotEmpty.
        /// </summary>
        private static Func<SimpleCondition, bool> InvalidNotEmptyCode
        {
            get
            {
                return simpleCond => simpleCond.ToString().EndsWith(" not empty") && simpleCond.Code == Operator.NotNull;
            }
        }

        /// <summary>
        /// Untyped dynamic names that end one character after the id.
        /// </summary>
        private static Func<SimpleCondition, bool> EndsWithPeriod
        {
            get { return c => c.DataType == DataType.Unknown && Regex.IsMatch(c.FieldName, DynamicFieldEndsWithPeriodRegEx); }
        }

        /// <summary>
        /// Untyped equality on a name that contains a list-id slash.
        /// </summary>
        private static Func<SimpleCondition, bool> IsManagedListCondition
        {
            get { return c => c.DataType == DataType.Unknown && c.Code == Operator.EqualTo && Regex.IsMatch(c.FieldName, UserDefinedListIdRegEx); }
        }

        /// <summary>
        /// "Any item is null" on the collection's ID is read as the collection being empty.
        /// </summary>
        private static Func<SimpleCondition, bool> IsCollectionEmptyCondition
        {
            get
            {
                return c => c.FieldName.EndsWith(".ID") && c.Quantifier == Quantifier.Any && c.Code == Operator.Null;
            }
        }

        /// <summary>
        /// "All items not empty" on the ID is read as the collection having items.
        /// </summary>
        private static Func<SimpleCondition, bool> IsCollectionNotEmptyCondition
        {
            get
            {
                return c => c.FieldName.EndsWith(".ID") && c.Quantifier == Quantifier.All && c.Code == Operator.NotEmpty;
            }
        }

        #endregion

        #region Cleaning

        /// <summary>
        /// Rules run in order, and the later ones test for DataType Unknown, so a rule that sets a
        /// type can stop later rules. Example: once EndsWithPeriod refreshes the type from the
        /// values, DynamicFieldRefProperty matches only if the inference returned Unknown.
        /// </summary>
        private static void CorrectInvalidMetadata(this SimpleCondition simpleCond)
        {
            if (InvalidNotEmptyCode(simpleCond))
                simpleCond.Code = Operator.NotEmpty;

            if (EndsWithPeriod(simpleCond))
            {
                simpleCond.StripInvalidEnding();
                simpleCond.RefreshDataType();
            }

            if (DynamicFieldRefProperty(simpleCond))
                simpleCond.DataType = DataType.String;

            if (IsManagedListCondition(simpleCond))
            {
                simpleCond.DataType = DataType.Lookup;
                simpleCond.FieldName = Regex.Replace(simpleCond.FieldName, ConditionTranslator.UserDefinedListIdRegEx, string.Empty);
                // Example: "Occurrence.Location/7.Name" loses "/7" and gains "ID" before its last
                // dot, giving "Occurrence.LocationID.Name". In a name with no dot, LastIndexOf
                // returns -1 and Insert throws.
                simpleCond.FieldName = simpleCond.FieldName.Insert(simpleCond.FieldName.LastIndexOf('.'), "ID");
            }

            if (IsSqlFunction(simpleCond))
                simpleCond.DataType = DataType.String;
        }

        #endregion

        #region Custom function handler infrastructure

        /// <summary>
        /// Each raiser calls its handler only when one is assigned. The handler edits args in
        /// place, and callers read TargetPath and Modified afterwards.
        /// </summary>
        private static void OnTranslatingFieldPath(TranslateTargetPathEventArgs args)
        {
            if (TranslateMetadataFieldPath != null)
                TranslateMetadataFieldPath(args);
        }

        private static void OnTranslatingPath(TranslateTargetPathEventArgs args)
        {
            if (TranslatePath != null)
                TranslatePath(args);
        }

        private static void OnTranslatingCollection(TranslateTargetPathEventArgs args)
        {
            if (TranslateCollection != null)
                TranslateCollection(args);
        }

        private static void OnCustomiseCriteria(CustomCriteriaEventArgs args)
        {
            if (CustomiseCriteria != null)
                CustomiseCriteria(args);
        }

        #endregion

        #region Fields & Delegates

        #region Delegates

        /// <summary>
        /// Public fields, not events: assigning replaces any handler already set, += chains
        /// handlers, and every caller in the process shares them.
        /// </summary>
        public static TranslatePathEventHandler TranslateMetadataFieldPath;
        public static TranslatePathEventHandler TranslatePath;
        public static TranslatePathEventHandler TranslateCollection;
        public static CustomCriteriaEventHandler CustomiseCriteria;

        #endregion

        /// <summary>
        /// Filled once in the static constructor.
        /// </summary>
        private static IList<ICustomFunctionOperator>
            mCustomFunctionOperators;

        private static IBacchusIdentityProvider mIdentityProvider;

        /// <summary>
        /// Readonly reference; the map is built once in the static constructor and only read
        /// afterwards.
        /// </summary>
        private static readonly Dictionary<string, string> mCollections;

        #endregion
    }
}
