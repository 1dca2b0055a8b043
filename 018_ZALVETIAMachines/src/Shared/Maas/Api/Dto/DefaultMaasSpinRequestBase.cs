namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// A route's request body with only its guid (free spins, re-spins).
    /// </summary>
    public class DefaultMaasSpinRequestBase
    {
        public string requestGUID { get; set; }
    }
}
