namespace OblaVo.Filters.Conditions
{
    /// <summary>
    /// CommonTableExpression encapsulates pertinent metadata and
    /// the user- and department-related literal constants to be used in an
    /// SQL Server Common Table Expression WITH clause.
    /// </summary>
    public class CommonTableExpression
    {
        public string FetchContext { get; set; }
        public QueryBuilder.FieldCollection Fields { get; set; }
        public Condition SearchCondition { get; set; }

        /// <summary>
        /// UserID and DepartmentID are plain ints, so an unset value reaches the WITH clause as 0
        /// rather than null.
        /// </summary>
        public int UserID { get; set; }
        public int DepartmentID { get; set; }
    }
}
