/*
 * Carries a SimpleCondition, fixed at construction, together with a DevExpress CriteriaOperator
 * and a ReplaceWholeExpression flag that any holder of the arguments may set.
 */
using System;
using DevExpress.Data.Filtering;

namespace OblaVo.Filters.Conditions
{
    public sealed class CustomCriteriaEventArgs : EventArgs
    {
        public CustomCriteriaEventArgs(SimpleCondition condition)
        {
            this.SourceCondition = condition;
        }

        public SimpleCondition SourceCondition
        {
            get;
            private set;
        }

        public CriteriaOperator Criteria
        {
            get;
            set;
        }

        public bool ReplaceWholeExpression
        {
            get;
            set;
        }
    }
}
