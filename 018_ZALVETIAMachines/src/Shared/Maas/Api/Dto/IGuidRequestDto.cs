namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// A request body that carries the request's guid, so a repeated request is known to the server.
    /// </summary>
    public interface IGuidRequestDto
    {
        string RequestGuid { get; set; }
    }
}
