using System.Collections.Generic;
using System.Linq;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.BaseGame;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using Line = ReelsEngine.BaseGame.ReelNetAPI.Line;

namespace ZALVETIA.Machines.Core.Lines
{
    /// <summary>
    /// One win line shown on its own on the machines' own engine, line model and renderer (the 4xx machines' form of
    /// the framework's single line): its sound around the line's action, the
    /// silent action given or else the line's icons (but the wilds) played with the single animation while the line is
    /// drawn for the spin config's blink.
    /// </summary>
    public class SingleLineSoundBlinkAction : BaseAction
    {
        protected readonly AnimationLinesDataItem _animationData;
        protected readonly string _singleAnimName;
        private readonly HashSet<int> _wildIcons;
        private readonly AbstractIntervalAction _noSoundAction;

        public SingleLineSoundBlinkAction(IReelEngine engine, IEnumerable<Line> winLines,
            AnimationLinesDataItem animationData, IEnumerable<int> wildIcons, AbstractIntervalAction noSoundAction = null,
            ILineModel lineModel = null, IReelsLinesObject lineRenderer = null, ISpinConfig config = null,
            string animation = null, string singleAnimName = null)
        {
            Engine = engine;
            WinLines = winLines;
            _animationData = animationData;
            _wildIcons = new HashSet<int>(wildIcons ?? Enumerable.Empty<int>());
            _noSoundAction = noSoundAction;
            LineModel = lineModel;
            LineRenderer = lineRenderer;
            Config = config;
            Animation = animation;
            _singleAnimName = singleAnimName ?? animation;
        }

        protected IReelEngine Engine { get; }

        protected IEnumerable<Line> WinLines { get; }

        protected ILineModel LineModel { get; }

        protected IReelsLinesObject LineRenderer { get; }

        protected ISpinConfig Config { get; }

        protected string Animation { get; }

        /// <summary>The line's sound (none unless a machine sets one).</summary>
        protected SoundPlayerNode Sound { get; set; }

        protected override AbstractIntervalAction Build()
        {
            var actions = new List<AbstractIntervalAction>();
            if (Sound != null)
                actions.Add(new PlaySoundAction(Sound));
            actions.Add(_noSoundAction ?? CreateLineAnimation());
            if (Sound != null)
                actions.Add(new StopSoundAction(Sound));
            return new SequenceInterval(actions);
        }

        /// <summary>The line drawn while its icons (but the wilds) play, for the blink's duration.</summary>
        protected virtual AbstractIntervalAction CreateLineAnimation()
        {
            var icons = _animationData.IconsBatch.Where(icon => icon.IsAnimated && !_wildIcons.Contains(icon.DrawableIndex)).ToList();
            var actions = icons.Select(icon => StartAnimationOnIcon(icon.Reel, icon.Line)).ToList();
            if (LineRenderer != null)
                actions.Add(new FuncIntervalAction(() => LineRenderer.DrawableLines.AddRange(_animationData.LinesBatch), true));
            actions.Add(new EmptyIntervalAction(Config?.BlinkDuration ?? 0));
            actions.AddRange(icons.Select(icon => StopAnimationOnIcon(icon.Reel, icon.Line)));
            if (LineRenderer != null)
                actions.Add(new FuncIntervalAction(() => LineRenderer.DrawableLines.Clear(), true));
            return new SequenceInterval(actions);
        }

        protected virtual AbstractIntervalAction StartAnimationOnIcon(int reelIndex, int lineIndex) =>
            IconAnimation(reelIndex, lineIndex, true);

        protected virtual AbstractIntervalAction StopAnimationOnIcon(int reelIndex, int lineIndex) =>
            IconAnimation(reelIndex, lineIndex, false);

        private AbstractIntervalAction IconAnimation(int reelIndex, int lineIndex, bool start)
        {
            return new FuncIntervalAction(() =>
            {
                var icon = Engine.GetStopedEntity(reelIndex, lineIndex);
                if (icon == null || string.IsNullOrEmpty(_singleAnimName))
                    return;
                if (start)
                    Engine.StartAnimation(icon, _singleAnimName);
                else
                    Engine.StopAnimation(icon, _singleAnimName);
            }, true);
        }
    }

    /// <summary>
    /// One win line shown on its own without sound, as <see cref="SingleLineSoundBlinkAction"/> shows it, no wild set
    /// apart (the 4xx machines' silent single line).
    /// </summary>
    public class SingleLineBlinkAction : SingleLineSoundBlinkAction
    {
        public SingleLineBlinkAction(IReelEngine engine, IEnumerable<Line> winLines, ILineModel lineModel,
            IReelsLinesObject lineRenderer, ISpinConfig config, string animation, AnimationLinesDataItem animationData,
            string singleAnimName = null)
            : base(engine, winLines, animationData, null, null, lineModel, lineRenderer, config, animation, singleAnimName)
        {
        }
    }
}
