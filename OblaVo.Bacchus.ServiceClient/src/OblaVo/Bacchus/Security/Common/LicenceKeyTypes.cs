namespace OblaVo.Bacchus.Security.Common
{
    /// <summary>
    /// The licence class that a session consumes.
    /// </summary>
    public enum CountableKeyType
    {
        /// <summary>No user limit applies.</summary>
        NONE,
        /// <summary>A business user.</summary>
        MAX_USERS,
        /// <summary>A secondary user.</summary>
        MAX_SECONDARY_USERS,
        /// <summary>An administrator only.</summary>
        MAX_ADMIN_USER
    }

    /// <summary>
    /// The licence features that are either on or off.
    /// </summary>
    public enum BooleanKeyType
    {
        ENABLE_INCIDENT_OCCURRENCES
    }

    /// <summary>
    /// How a match condition compares the object's value with its MatchValue.
    /// </summary>
    public enum CompareMethod
    {
        Equal,
        NotEqual
    }
}
