namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// A spin's request body: the bet's token and the request's guid.
    /// </summary>
    public class DefaultMaasSpinRequest : DefaultMaasSpinRequestBase
    {
        public string betToken { get; set; }
    }
}
