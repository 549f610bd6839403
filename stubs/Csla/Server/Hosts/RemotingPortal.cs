// Stand-in for part of CSLA .NET (Csla.Server.Hosts.RemotingPortal), written from the use that
// OblaVo.ActiveObjects makes of it: only its type is used, to tell the server, where it is
// registered as a well-known remoting service.
using System;

namespace Csla.Server.Hosts
{
    /// <summary>
    /// The data portal's remoting host object.
    /// </summary>
    public class RemotingPortal : MarshalByRefObject
    { }
}
