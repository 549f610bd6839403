// Stand-in for the application server's general cache: a table in memory shared by every client.
using OblaVo.Bacchus.BusinessObjects.Security;

namespace OblaVo.Bacchus.Server
{
    public class GeneralCacheServer : ServerObject, IGeneralCacheServer
    {
        private readonly ServerState mState;

        public GeneralCacheServer(ServerState state)
        {
            mState = state;
        }

        public bool Contains(string key)
        {
            lock (mState.Cache)
                return mState.Cache.ContainsKey(key);
        }

        /// <summary>
        /// Replaces a value already kept under the key.
        /// </summary>
        public void Add(string key, object val)
        {
            lock (mState.Cache)
                mState.Cache[key] = val;
        }

        /// <summary>
        /// Null when nothing is kept under the key.
        /// </summary>
        public object GetVal(string key)
        {
            lock (mState.Cache)
            {
                object val;
                return mState.Cache.TryGetValue(key, out val) ? val : null;
            }
        }
    }
}
