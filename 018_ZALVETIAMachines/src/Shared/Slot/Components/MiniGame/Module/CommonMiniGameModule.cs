using Autofac;

namespace ZALVETIA.Machines.Shared.Slot.Components.MiniGame.Module
{
    /// <summary>
    /// The mini game's shared registrations, which a machine's mini game module loads before its own (written from 451's
    /// module). What its mini game's classes take beyond their own (the open popup manager, the win line factory, the
    /// response providers) every MAAS machine already has, so nothing more is registered here.
    /// </summary>
    public class CommonMiniGameModule : Autofac.Module
    {
    }
}
