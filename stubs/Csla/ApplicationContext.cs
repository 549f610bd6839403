// Stand-in for part of CSLA .NET (Csla.ApplicationContext), written from the use that
// OblaVo.ActiveObjects makes of it: only the members it calls.
using System.Configuration;

namespace Csla
{
    public static class ApplicationContext
    {
        /// <summary>
        /// The data portal proxy named by the app setting CslaDataPortalProxy, or "Local" when it
        /// is not set.
        /// </summary>
        public static string DataPortalProxy
        {
            get
            {
                string proxy = ConfigurationManager.AppSettings["CslaDataPortalProxy"];

                if (string.IsNullOrEmpty(proxy))
                    return "Local";

                return proxy;
            }
        }
    }
}
