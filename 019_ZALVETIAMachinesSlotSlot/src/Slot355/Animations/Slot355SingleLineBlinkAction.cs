using System.Collections.Generic;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.Lines;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Slot.Slot379.ActionProviders.WinLines;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Slot.Slot.Slot355.Animations
{
    /// <summary>
    /// A win line shown on its own without sound on the 355 family's engines (one a cell, 417 takes it): the sound
    /// line of the family without its sound, no wild set apart.
    /// </summary>
    public class Slot355SingleLineBlinkAction : Slot379SingleLineSoundBlinkAction
    {
        public Slot355SingleLineBlinkAction(Slot355ReelEngineHelper reelEngineHelper, IReelEngine engine, IEnumerable<Line> winLines,
            ILineModel lineModel, IReelsLinesObject lineRenderer, ISpinConfig config, string animation, AnimationLinesDataItem animationData,
            string singleAnimName = null)
            : base(reelEngineHelper, engine, winLines, animationData, null, null, lineModel, lineRenderer, config, animation, singleAnimName)
        {
        }
    }
}
