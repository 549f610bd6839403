namespace OblaVo.CommonInterfaces
{
    /// <summary>
    /// Supplies the current session's user and department IDs, which replace the tokens Me (-3)
    /// and MyDepartment (-4) in conditions.
    /// </summary>
    public interface IBacchusIdentityProvider
    {
        int GetCurrentUserID();
        int GetCurrentUserDepartmentID();
    }
}
