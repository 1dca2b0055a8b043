using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using Evtero.Components;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.Lines;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Utils.AnimatePropertyActions;
using ZALVETIA.Machines.Slot.Actions.Lines;

namespace ZALVETIA.Machines.Slot.Actions.Scale
{
    /// <summary>
    /// What the scaled win animations share: instead of drawing its lines, a win scales the engine's animated icons'
    /// holder up and back (a pulse), with the win sound.
    /// </summary>
    public abstract class ScaleLineActionBase : LineActionBase
    {
        /// <summary>How far and how long a pulse scales the holder (invented: no file gives them).</summary>
        private const float PulseScale = 1.1f;
        private const float PulseDuration = 0.25f;

        private readonly GameComponent _objectToScale;

        protected ScaleLineActionBase(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines, ISpinConfig config,
            string animation, ISoundPlayerWrapper winSound, GameComponent objectToScale)
            : base(engine, viewReels, winLines, null, null, config, animation, winSound)
        {
            _objectToScale = objectToScale;
        }

        /// <summary>The holder scaled up and back, with the win sound; nothing to scale where the scene has no holder.</summary>
        protected AbstractIntervalAction ScalePulseWithSound()
        {
            if (_objectToScale == null)
                return new SequenceInterval(Sound(WinSound, true), Sound(WinSound, false));
            return new SequenceInterval(Sound(WinSound, true),
                new ScaleAction(_objectToScale, PulseDuration, new Vector2D(1, 1), new Vector2D(PulseScale, PulseScale)),
                new ScaleAction(_objectToScale, PulseDuration, new Vector2D(PulseScale, PulseScale), new Vector2D(1, 1)),
                Sound(WinSound, false));
        }
    }

    /// <summary>An auto spin's win scaled once, so the next spin follows; without a win the configured pause.</summary>
    public class AutoSpinScaleAction : ScaleLineActionBase
    {
        /// <summary>As the machines' providers make it, with their core sound models' sounds.</summary>
        public AutoSpinScaleAction(ReelEngine engine, IEnumerable<Line> winLines, List<List<int>> viewReels, ISpinConfig config,
            SoundPlayerNode winSound, GameComponent objectToScale)
            : this(engine, winLines, viewReels, config, winSound?.ToSoundWrapper(), objectToScale)
        {
        }

        /// <summary>As the multi-engine scale animations make it, with the slot's sound models' sounds.</summary>
        public AutoSpinScaleAction(ReelEngine engine, IEnumerable<Line> winLines, List<List<int>> viewReels, ISpinConfig config,
            ISoundPlayerWrapper winSound, GameComponent objectToScale)
            : base(engine, viewReels, winLines, config, null, winSound, objectToScale)
        {
        }

        protected override AbstractIntervalAction Build()
        {
            return WinLines.Length == 0 ? NoWinAction() : ScalePulseWithSound();
        }
    }

    /// <summary>
    /// A scatter win scaled: the spin sound stops when only scatters pay, the win scales with its sound, then the
    /// scatter icons on the view play their animation.
    /// </summary>
    public class ScatterScaleAction : ScaleLineActionBase
    {
        private readonly ISoundPlayerWrapper _spinSound;
        private readonly List<int> _scatterIcons;

        public ScatterScaleAction(ReelEngine engine, List<List<int>> viewReels, IEnumerable<Line> winLines, ISpinConfig config,
            string animation, SoundPlayerNode winSound, SoundPlayerNode spinSound, IEnumerable<int> scatterIcons,
            GameComponent objectToScale)
            : base(engine, viewReels, winLines, config, animation, winSound?.ToSoundWrapper(), objectToScale)
        {
            _spinSound = spinSound?.ToSoundWrapper();
            _scatterIcons = (scatterIcons ?? Enumerable.Empty<int>()).ToList();
        }

        protected override AbstractIntervalAction Build()
        {
            var actions = new List<AbstractIntervalAction>();
            if (WinLines.All(line => line.LineIndex == 0))
                actions.Add(Sound(_spinSound, false));
            actions.Add(ScalePulseWithSound());
            if (ViewReels != null)
            {
                for (var reel = 0; reel < ViewReels.Count; reel++)
                {
                    for (var row = 0; row < ViewReels[reel].Count; row++)
                    {
                        if (_scatterIcons.Contains(ViewReels[reel][row]))
                            actions.Add(ActionPlans.Line.StartAnimationOnIcon(Engine, reel, row, Animation));
                    }
                }
            }
            return new SequenceInterval(actions);
        }
    }
}
