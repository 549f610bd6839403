/*
 * Base for lookup helpers: it keeps a lookup provider, asks the derived class for a field name,
 * and rejects a null or empty one at construction. Derived classes also supply calculated path and
 * field names.
 */
using OblaVo.Utilities;
using System.IO;

namespace OblaVo.Filters.Conditions
{
    public abstract class LookupHelperBase : ILookupValueHelper
    {
        public string FieldName { get; private set; }
        readonly ILookupValues mLookupProvider;

        public ILookupValues LookupProvider { get {
	        return this.mLookupProvider;
        } }

        public abstract string GetFieldName();

        public abstract string GetCalculatedPath(SimpleCondition condition);

        public abstract string GetReferenceListFieldName();

        public abstract string GetCalculatedFieldName();

        protected LookupHelperBase(ILookupValues lookupProvider) {
            this.mLookupProvider = lookupProvider;
            // GetFieldName runs before any derived constructor body, so it may only use state that
            // is already set at that point.
            FieldName = GetFieldName();
            if (string.IsNullOrEmpty(FieldName))
                throw new InvalidDataException("FieldName is required");
        }
    }
}
