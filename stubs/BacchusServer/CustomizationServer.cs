// Stand-in for the application server's customisation server, written from the calls that
// OblaVo.Bacchus.ServiceClient makes; the labels come from the data file.
using System;
using System.Collections;
using System.Linq;
using OblaVo.Bacchus.BusinessObjects.Security;

namespace OblaVo.Bacchus.Server
{
    public class CustomizationServer : ServerObject, ICustomizationServer
    {
        private readonly ServerState mState;

        public CustomizationServer(ServerState state)
        {
            mState = state;
        }

        public Hashtable GetCustomisations(string sessionID, string culture)
        {
            return GetCustomisationsNoSession(mState.GetSession(sessionID).Info.ConnectionID, culture);
        }

        /// <summary>
        /// The labels of the culture by path.
        /// </summary>
        public Hashtable GetCustomisationsNoSession(string connectionID, string culture)
        {
            mState.Data.GetConnection(connectionID);
            Hashtable labels = new Hashtable();
            foreach (LabelData label in mState.Data.Labels.Where(l => l.Culture == culture))
                labels[label.Path] = label.Text;
            return labels;
        }

        public string GetLabel(string sessionID, string path, string culture, bool isMetadataPath)
        {
            return GetLabelNoSession(mState.GetSession(sessionID).Info.ConnectionID, path, culture, isMetadataPath);
        }

        /// <summary>
        /// A path without a label shows as itself, a metadata path as its last member.
        /// </summary>
        public string GetLabelNoSession(string connectionID, string path, string culture, bool isMetadataPath)
        {
            string label = GetCustomisationsNoSession(connectionID, culture)[path] as string;
            if (label != null)
                return label;
            return isMetadataPath ? path.Substring(path.LastIndexOf('.') + 1) : path;
        }

        /// <summary>
        /// The label of each step of a dotted metadata path, joined by dots.
        /// </summary>
        public string GetDisplayPath(string sessionID, string path, string culture)
        {
            string[] steps = path.Split('.');
            return string.Join(".", steps.Select((step, i) => GetLabel(sessionID, string.Join(".", steps, 0, i + 1), culture, true)).ToArray());
        }

        /// <summary>
        /// The labels are read again from the data file.
        /// </summary>
        public void ClearCache(string connectionString, string culture)
        {
            mState.Reload((data, file) => data.Labels = file.Labels);
        }
    }
}
