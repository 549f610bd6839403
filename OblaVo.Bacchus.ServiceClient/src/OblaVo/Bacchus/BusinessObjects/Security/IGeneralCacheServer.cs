namespace OblaVo.Bacchus.BusinessObjects.Security
{
    /// <summary>
    /// A cache shared by every client of the application server.
    /// </summary>
    public interface IGeneralCacheServer
    {
        bool Contains(string key);
        void Add(string key, object val);
        object GetVal(string key);
    }
}
