using System;
using System.Collections.Generic;

namespace OblaVo.Bacchus.Security.Common
{
    /// <summary>
    /// The commands that holding a command implies, read from the command names:
    /// CanSave&lt;X&gt; implies CanOpen&lt;X&gt;, and CanManage&lt;X&gt; implies CanCreate&lt;X&gt;
    /// and CanDelete&lt;X&gt;, where those commands exist.
    /// </summary>
    public static class ImpliedPermissions
    {
        public static SecurableCommandID[] GetImpliedPermissions(SecurableCommandID command)
        {
            string name = command.ToString();
            List<SecurableCommandID> implied = new List<SecurableCommandID>();

            if (name.StartsWith("CanSave", StringComparison.Ordinal))
            {
                AddIfDefined(implied, "CanOpen" + name.Substring("CanSave".Length));
            }
            else if (name.StartsWith("CanManage", StringComparison.Ordinal))
            {
                AddIfDefined(implied, "CanCreate" + name.Substring("CanManage".Length));
                AddIfDefined(implied, "CanDelete" + name.Substring("CanManage".Length));
            }

            return implied.ToArray();
        }

        private static void AddIfDefined(List<SecurableCommandID> implied, string name)
        {
            if (Enum.IsDefined(typeof(SecurableCommandID), name))
                implied.Add((SecurableCommandID)Enum.Parse(typeof(SecurableCommandID), name));
        }
    }
}
