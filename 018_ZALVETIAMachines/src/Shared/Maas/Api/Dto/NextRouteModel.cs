namespace ZALVETIA.Machines.Shared.Maas.Api.Dto
{
    /// <summary>
    /// The route the server expects next (start, spin, freeSpin, reSpin...).
    /// </summary>
    public class NextRouteModel
    {
        public string Next { get; set; }
    }
}
