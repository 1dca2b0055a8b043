namespace ZALVETIA.Machines.Shared.Maas.Api.Dto.FreeSpin
{
    /// <summary>
    /// A route's answer that carries the free spins' state.
    /// </summary>
    public interface IFreeSpinInfoContainableResponse
    {
        FreeSpinsDto FreeSpins { get; }
    }
}
