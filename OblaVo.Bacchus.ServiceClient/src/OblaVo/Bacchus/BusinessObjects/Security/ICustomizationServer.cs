/*
 * Labels and customisations are looked up by session ID, or in the NoSession forms by connection
 * ID instead. Every call takes a culture, and the label calls also take isMetadataPath to say what
 * kind of path they are given.
 */
using System.Collections;

namespace OblaVo.Bacchus.BusinessObjects.Security
{
    /// <summary>
    /// Customised labels, per culture, by session or by connection.
    /// </summary>
    public interface ICustomizationServer
    {
        string GetDisplayPath(string sessionID, string path, string culture);
        string GetLabel(string sessionID, string path, string culture, bool isMetadataPath);
        string GetLabelNoSession(string connectionID, string path, string culture, bool isMetadataPath);
        void ClearCache(string connectionString, string culture);
        Hashtable GetCustomisations(string sessionID, string culture);
        Hashtable GetCustomisationsNoSession(string connectionID, string culture);
    }
}
