/*
 * Keeps the current session in memory in front of session storage. The first read loads it, writes
 * and removals update both memory and storage, and IsExpired judges the in-memory copy against a
 * safety gap.
 */
namespace ElleZo.Session {
    using Browser.Ng;
    using System;

    internal class CachedSession
    {
        private readonly TimeSpan _gap;
        private readonly ISessionStorage<OneSession> _storage;
        private readonly string _storageId;

        private bool _isCached;
        private OneSession _session;

        public CachedSession(ISessionStorage<OneSession> storage, string storageId, TimeSpan gap)
        {
            _storage = storage;
            _storageId = storageId;
            _gap = gap;
        }

        public OneSession Session
        {
            get
            {
                // A null load still marks the value as cached, and nothing resets the flag, so
                // TryLoad runs at most once per instance.
                if (!_isCached)
                {
                    InternalSession = _storage.TryLoad(_storageId);
                }
                return InternalSession;
            }

            set
            {
                InternalSession = value;
                _storage.Save(InternalSession);
            }
        }

        private OneSession InternalSession
        {
            get
            {
                return _session;
            }

            set
            {
                _isCached = true;
                _session = value;
            }
        }

        public void Remove()
        {
            InternalSession = null;
            _storage.Remove(_storageId);
        }

        public bool IsExpired()
        {
            // This reads only the in-memory value, so it is false until Session has been read or
            // set. Example: with a 60-second gap, a session expiring at 10:00 counts as expired
            // from 9:59.
            return InternalSession != null && InternalSession.ExpirationTime - _gap < DateTime.Now;
        }
    }
}
