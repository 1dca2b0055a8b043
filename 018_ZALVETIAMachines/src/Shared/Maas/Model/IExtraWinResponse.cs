namespace ZALVETIA.Machines.Shared.Maas.Model
{
    /// <summary>
    /// A route's model with the kind of its win (big, mega...).
    /// </summary>
    public interface IExtraWinResponse
    {
        ExtraWinType WinType { get; }
    }
}
