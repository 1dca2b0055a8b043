using System.Collections.Generic;

namespace RemoteResources
{
    /// <summary>
    /// The files that are downloaded together under one id.
    /// </summary>
    public class RemoteResourceBundle<TBundleId, TResource>
    {
        public TBundleId Id { get; set; }
        public List<TResource> Resources { get; set; } = new List<TResource>();
    }
}
