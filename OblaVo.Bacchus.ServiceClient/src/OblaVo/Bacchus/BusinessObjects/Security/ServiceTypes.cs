using System;

namespace OblaVo.Bacchus.BusinessObjects.Security
{
    // The types below are only passed through the client to the application server.

    /// <summary>
    /// Why a session is dropped; its callers name no value.
    /// </summary>
    public enum DropSessionReason
    {
    }

    /// <summary>
    /// The kind of client that keeps a session alive; its callers name no value.
    /// </summary>
    public enum ClientType
    {
    }

    [Serializable]
    public class ServiceCallerArgs
    {
    }

    [Serializable]
    public class SignatureAuthenticationInfo
    {
    }

    /// <summary>
    /// A point in a workflow that may ask for an electronic signature, known by its name.
    /// </summary>
    [Serializable]
    public class SignaturePointInfo
    {
        public string Name { get; set; }
    }

    [Serializable]
    public class OccurrenceDynamicFieldInfo
    {
    }

    public interface IActiveDirectoryUserInfo
    {
    }

    /// <summary>
    /// A directory user as the application server hands it out: what IActiveDirectoryUserInfo
    /// gives, and nothing more.
    /// </summary>
    [Serializable]
    public class ActiveDirectoryUserInfo : IActiveDirectoryUserInfo
    {
    }

    public interface IServerSettings
    {
    }
}
