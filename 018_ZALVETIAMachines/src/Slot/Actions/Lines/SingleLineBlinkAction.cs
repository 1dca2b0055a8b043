using System.Collections.Generic;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Actions.Lines
{
    /// <summary>
    /// One win line shown on its own as <see cref="SingleLineSoundBlinkAction"/> shows it, no wild set apart, with the
    /// sound given (none by default): the silent single line of 177's and 122's regular spins.
    /// </summary>
    public class SingleLineBlinkAction : SingleLineSoundBlinkAction
    {
        public SingleLineBlinkAction(ReelEngine engine, IEnumerable<Line> winLines, ILineModel lineModel,
            IReelsLinesObject lineRenderer, ISpinConfig config, string animation, AnimationLinesDataItem item,
            ISoundPlayerWrapper sound = null)
            : base(engine, winLines, item, null, null, lineModel, lineRenderer, config, animation, sound)
        {
        }
    }
}
