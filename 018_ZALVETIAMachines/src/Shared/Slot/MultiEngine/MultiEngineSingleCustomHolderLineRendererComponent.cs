using ZALVETIA.Machines.Slot.EnvironmentComponents;

namespace ZALVETIA.Machines.Shared.Slot.MultiEngine
{
    /// <summary>
    /// The win lines' layer of a multi-engine slot in one holder of the scene named by the machine (417's
    /// module names "lines_holder_0"): every engine's lines are drawn on it.
    /// </summary>
    public class MultiEngineSingleCustomHolderLineRendererComponent : LineRendererComponent
    {
        private readonly string _holderName;

        public MultiEngineSingleCustomHolderLineRendererComponent(string holderName)
        {
            _holderName = holderName;
        }

        protected override string HolderName => _holderName;
    }
}
