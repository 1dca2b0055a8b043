using System;

namespace ZALVETIA.Machines.Shared.Maas.Request
{
    /// <summary>
    /// A guid a request keeps under its name until it is cleared, so a repeated request is sent
    /// with the same guid.
    /// </summary>
    public interface IRequestGuidManager
    {
        Guid GetOrCreate(string name);

        void Clear(string name);
    }
}
