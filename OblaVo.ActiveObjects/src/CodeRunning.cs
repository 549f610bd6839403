/*
 * Decides whether the process is a CSLA remoting server by looking for RemotingPortal among the
 * registered well-known service types.
 */
using System;
using System.Runtime.Remoting;

namespace OblaVo.ActiveObjects
{
	public class CodeRunning
	{
		static private bool mChecked = false;
		static private bool mOnServer = false;
	
		static public bool OnClient()
		{
			return !OnServer();
		}

        static public bool OnServer()
        {
            // The answer is fixed after the first call, so a portal registered later is not seen.
            if (mChecked)
                return mOnServer;

            foreach (WellKnownServiceTypeEntry ser in RemotingConfiguration.GetRegisteredWellKnownServiceTypes())
            {
                if (ser.ObjectType.Equals(typeof(Csla.Server.Hosts.RemotingPortal)))
                    mOnServer = true;
            }

            mChecked = true;

            return mOnServer;
        }
	}
}
