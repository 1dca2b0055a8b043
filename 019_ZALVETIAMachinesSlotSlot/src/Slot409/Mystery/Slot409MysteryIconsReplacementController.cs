using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.Mystery
{
    /// <summary>
    /// The bowl's mystery icons on the base game's reels (the first engine, as its background setter fills it):
    /// the spin's replacements shown in place (each cell's icon becomes its replacement) and taken back (the
    /// mystery icon again) as re-spins begin.
    /// </summary>
    public class Slot409MysteryIconsReplacementController
    {
        private readonly IResponseProvider<Slot409MaasSpinModel> _spinModel;
        private readonly IMultiReelEngine _multiReelEngine;

        public Slot409MysteryIconsReplacementController(IResponseProvider<Slot409MaasSpinModel> spinModel,
            IMultiReelEngine multiReelEngine)
        {
            _spinModel = spinModel;
            _multiReelEngine = multiReelEngine;
        }

        public bool IsAnyReplacement()
        {
            return _spinModel.Current?.MysteryIconReplacements?.IconReplacements.Any() == true;
        }

        public void ReplaceIcons()
        {
            SetIcons(true);
        }

        public void RevertGameFieldReplacement()
        {
            SetIcons(false);
        }

        private void SetIcons(bool replaced)
        {
            if (!IsAnyReplacement())
            {
                return;
            }

            var engine = _multiReelEngine.ReelEngines[0];
            foreach (var replacement in _spinModel.Current.MysteryIconReplacements.IconReplacements)
            {
                engine.SetIconId(replacement.Position.X, replacement.Position.Y,
                    replaced ? replacement.ToIconId : replacement.FromIconId);
            }
        }
    }
}
