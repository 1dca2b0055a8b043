/*
 * Builds one sequence of interval actions around an optional sound: the sound starts first and
 * stops last. Between them, either a given prebuilt action runs as it is, or the line is animated
 * from the item. In that case each non-wild icon starts the named animation, the item's lines are
 * drawn, blink once for the config's blink duration and are cleared, and then the same icons stop
 * the animation. Each part is skipped when the argument it needs is null or empty. With nothing
 * left, an empty zero-length action is returned.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.Lines;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Actions.Sounds;

namespace ZALVETIA.Machines.Slot.Actions.Lines
{
    /// <summary>
    /// One win line shown on its own: its lines drawn and blinking while its icons (but the wilds) play the animation,
    /// with the win sound when one is given. Given a silent action of the same line, it plays that one with the sound.
    /// </summary>
    public class SingleLineSoundBlinkAction : BaseAction
    {
        private readonly ReelEngine _engine;
        private readonly AnimationLinesDataItem _item;
        private readonly HashSet<int> _wildIndexes;
        /// <summary>
        /// When set, this replaces the whole icon and line part, and the item, wilds, renderer,
        /// config and animation are not read.
        /// </summary>
        private readonly AbstractIntervalAction _noSoundAction;
        private readonly IReelsLinesObject _lineRenderer;
        private readonly ISpinConfig _config;
        private readonly string _animation;
        private readonly ISoundPlayerWrapper _sound;

        public SingleLineSoundBlinkAction(ReelEngine engine, IEnumerable<Line> winLines, AnimationLinesDataItem item,
            IEnumerable<int> wildIndexes, AbstractIntervalAction noSoundAction, ILineModel lineModel = null,
            IReelsLinesObject lineRenderer = null, ISpinConfig config = null, string animation = null,
            ISoundPlayerWrapper sound = null)
        {
            _engine = engine;
            _item = item;
            // A null wild list means no icon is set apart.
            _wildIndexes = new HashSet<int>(wildIndexes ?? Enumerable.Empty<int>());
            _noSoundAction = noSoundAction;
            _lineRenderer = lineRenderer;
            _config = config;
            _animation = animation;
            _sound = sound;
        }

        protected override AbstractIntervalAction Build()
        {
            var actions = new List<AbstractIntervalAction>();
            if (_sound != null)
                actions.Add(new PlaySoundAction(_sound));
            if (_noSoundAction != null)
            {
                actions.Add(_noSoundAction);
            }
            else
            {
                // Icons are matched by DrawableIndex against the wild set. ToList fixes the list
                // so the start and stop steps use the same icons. For example, wilds {10} and
                // icons with indexes 3, 10, 4 leave 3 and 4.
                var icons = _item.IconsBatch.Where(icon => !_wildIndexes.Contains(icon.DrawableIndex)).ToList();
                var animated = !string.IsNullOrEmpty(_animation);
                if (animated)
                    actions.AddRange(icons.Select(icon => ActionPlans.Line.StartAnimationOnIcon(_engine, icon.Reel, icon.Line, _animation)));
                // Both the renderer and the config are needed; if either is null, no line is
                // drawn, blinked or cleared, but the icon animations still run.
                if (_lineRenderer != null && _config != null)
                {
                    actions.Add(ActionPlans.Line.AddLinesToDraw(_lineRenderer, _item.LinesBatch));
                    actions.Add(ActionPlans.Line.Blink(_lineRenderer, _config.BlinkDuration, 1));
                    actions.Add(ActionPlans.Line.ClearLines(_lineRenderer));
                }
                // Animations start before the lines are drawn and stop only after they are
                // cleared, so the icons animate through the whole blink.
                if (animated)
                    actions.AddRange(icons.Select(icon => ActionPlans.Line.StopAnimationOnIcon(_engine, icon.Reel, icon.Line, _animation)));
            }
            if (_sound != null)
                actions.Add(new StopSoundAction(_sound));
            return actions.Count == 0 ? new EmptyIntervalAction(0) : new SequenceInterval(actions);
        }
    }
}
