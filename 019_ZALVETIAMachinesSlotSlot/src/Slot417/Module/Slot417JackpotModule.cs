using Autofac;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Module;

/// <summary>
/// Registers nothing; loading this module adds no jackpot services.
/// </summary>
public class Slot417JackpotModule : Autofac.Module
{

     public Slot417JackpotModule()
    {
    }
}
