/*
 * Serializable licence types, returned by GetCurrentLicenceDetails and
 * GetDatabaseLicenceAllocations.
 */
using System;

namespace OblaVo.Bacchus.BusinessObjects.Security.Licencing
{
    [Serializable]
    public class LicenceDetails
    {
    }

    [Serializable]
    public class DbLicenceAllocation
    {
    }
}
