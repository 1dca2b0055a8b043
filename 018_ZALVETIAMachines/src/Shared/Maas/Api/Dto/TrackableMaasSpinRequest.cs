using System.Collections.Generic;

namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// A spin's request body with the client's state the server tracks (fast spin, autoplay...).
    /// </summary>
    public class TrackableMaasSpinRequest : DefaultMaasSpinRequest
    {
        public Dictionary<TrackingDataType, object> trackingData { get; set; }
    }
}
