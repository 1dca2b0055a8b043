namespace ZALVETIA.Machines.Shared.Maas.Model
{
    /// <summary>
    /// A route's model that names the route the server expects next.
    /// </summary>
    public interface IRouteResponse
    {
        string NextRoute { get; }
    }
}
