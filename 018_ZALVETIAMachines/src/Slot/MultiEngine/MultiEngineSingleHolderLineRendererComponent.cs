namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The win lines' layer of a multi-engine slot in one holder for all its engines, under the name 107's and 213's
    /// builders give it: the first engine's lines' holder, as <see cref="MultiEngineLineRendererComponent"/>.
    /// </summary>
    public class MultiEngineSingleHolderLineRendererComponent : MultiEngineLineRendererComponent
    {
    }
}
