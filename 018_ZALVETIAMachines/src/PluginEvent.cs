using Slots.Common.Machines;

namespace ZALVETIA.Machines
{
    /// <summary>
    /// Plugin Event handler
    /// </summary>
    public delegate void PluginEvent(IPlugin plugin);
}
