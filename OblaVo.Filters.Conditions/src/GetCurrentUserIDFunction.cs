/*
 * Criteria function that, unlike the SQL-only functions beside it, is evaluated in memory by
 * asking an assigned identity provider for the current user's ID.
 */
using System;
using DevExpress.Data.Filtering;
using OblaVo.CommonInterfaces;

namespace OblaVo.Filters.Conditions
{
    public sealed class GetCurrentUserIDFunction : IBacchusIdentityCustomFunctionOperator
    {
        public const string FunctionName = "GetCurrentUserID";

        #region IBacchusIdentityCustomFunctionOperator Members

        public IBacchusIdentityProvider IdentityProvider { get; set; }

        public object Evaluate(params object[] operands)
        {
            // Without an assigned IdentityProvider the result is -1, so assign it before
            // evaluating.
            return (IdentityProvider != null ? IdentityProvider.GetCurrentUserID() : -1);
        }

        public string Name
        {
            get
            {
                return FunctionName;
            }
        }

        public Type ResultType(params Type[] operands)
        {
            return typeof(int);
        }

        #endregion
    }
}
