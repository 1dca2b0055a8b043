using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Slot.Slot384.Animations;
using ZALVETIA.Machines.Slot.Slot.Slot408.NudgeIcons;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.WinLines
{
    /// <summary>
    /// The auto spins' and free spins' win of the machine: the wilds of the mystery reels
    /// spread over their reels first (in free spins on every spin, else on a winning one), then the win plays as the
    /// MAAS machines' auto spins' win, the scatter (the free spins' icon) left out of the icons' animation.
    /// </summary>
    internal class Slot408AutoSpinNoWinLineAction : Slot384AutoSpinNoWinLineAction
    {
        private readonly Slot408NudgeController _nudgeController;
        private readonly int _wildIconId;
        private readonly bool _isFreeSpins;
        private readonly List<int> _mysteryReels;

        public Slot408AutoSpinNoWinLineAction(Slot408NudgeController nudgeController, IReelEngine engine, List<List<int>> viewReels,
            IEnumerable<Line> winLines, ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, SoundPlayerNode winSound,
            SoundPlayerNode fsSound, int wildIconId, bool isFreeSpins, List<int> mysteryReels, int scatterIconId)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, winSound, fsSound, scatterIconId)
        {
            _nudgeController = nudgeController;
            _wildIconId = wildIconId;
            _isFreeSpins = isFreeSpins;
            _mysteryReels = mysteryReels;
        }

        protected override AbstractIntervalAction Build()
        {
            if (!_isFreeSpins && WinLines.Length == 0)
                return base.Build();

            return new SequenceInterval(_nudgeController.ExpandWilds(_mysteryReels, _wildIconId), base.Build());
        }
    }
}
