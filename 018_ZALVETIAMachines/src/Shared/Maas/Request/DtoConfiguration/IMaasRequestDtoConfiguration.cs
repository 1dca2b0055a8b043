namespace ZALVETIA.Machines.Shared.Maas.Request.DtoConfiguration
{
    /// <summary>
    /// The request bodies of a machine's routes, made fresh for each request.
    /// </summary>
    public interface IMaasRequestDtoConfiguration
    {
        object CreateDto(string route);
    }
}
