using System.Collections.Generic;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Slot.Slot384.Animations;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Actions
{
    /// <summary>
    /// An auto spin's wins: the 4xx machines' auto spin line on the main
    /// engine, which the multi-engine is handed beside.
    /// </summary>
    internal class Slot414AutoSpinNoWinLineAction : Slot384AutoSpinNoWinLineAction
    {
        public Slot414AutoSpinNoWinLineAction(IReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines,
            ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, SoundPlayerNode winSound,
            SoundPlayerNode spinSound, IMultiReelEngine multiReelEngine)
            : base(engine, viewReels, winLines, lineModel, lineRenderer, config, winSound, spinSound)
        {
        }
    }
}
