using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Request
{
    /// <summary>
    /// Keeps one guid for each request name until it is cleared.
    /// </summary>
    public class RequestGuidManager : IRequestGuidManager
    {
        private readonly Dictionary<string, Guid> _guids = new Dictionary<string, Guid>();

        public Guid GetOrCreate(string name)
        {
            if (!_guids.TryGetValue(name, out var guid))
            {
                guid = Guid.NewGuid();
                _guids[name] = guid;
            }

            return guid;
        }

        public void Clear(string name)
        {
            _guids.Remove(name);
        }
    }
}
