/*
 * Bonus line animation that defers to the base BonusLineAction, except when the spin has no
 * winning lines.
 */
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot156
{
	internal class Slot156BonusLineAction(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines, ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation, ISoundPlayerWrapper winSound, List<int> bonusIcons) : BonusLineAction(engine, viewReels, winLines, lineModel, lineRenderer, config, animation, winSound, bonusIcons)
	{
		protected override AbstractIntervalAction Build()
		{
			// When WinLines is empty, a zero-length EmptyIntervalAction is returned, so nothing is
			// built or played. Otherwise base.Build produces the usual animation.
			return !WinLines.Any() ? new Evtero.Actions.Interval.EmptyIntervalAction(0) : base.Build();
		}
	}
}
