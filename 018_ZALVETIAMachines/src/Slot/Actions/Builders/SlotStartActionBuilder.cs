using System;
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Slot.Actions;
using IReelEngine = ZALVETIA.Machines.Core.IReelEngine;
using ReelEngine = ZALVETIA.Machines.Core.ReelEngine;

namespace ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders
{
    /// <summary>
    /// A reel engine's spin start built step by step: its lines cleared, the spin sound looping, and its reels' starts
    /// (each built by a reel's builder; the reels all at once unless the kind given with them says one after another).
    /// </summary>
    public class SlotStartActionBuilder : ActionBuilder<SlotStartActionBuilder>
    {
        private readonly ReelEngine _engine;
        private readonly IReelSoundModel _sounds;
        private readonly IReelsLinesObject _lines;
        private readonly ISpinConfig _spinConfig;

        public SlotStartActionBuilder(IReelEngine engine, IReelSoundModel sounds, IReelsLinesObject lines, ISpinConfig spinConfig,
            BuildType buildType = BuildType.Series)
            : base(buildType)
        {
            // The engine itself, or the one the slot's decorator stands for (a single-engine machine's IReelEngine).
            _engine = engine as ReelEngine ?? (ReelEngine)((ZALVETIA.Machines.Shared.Slot.EnvironmentComponents.ReelEngineDecoratorComponent)engine).Engine;
            _sounds = sounds;
            _lines = lines;
            _spinConfig = spinConfig;
        }

        /// <summary>The win lines drawn on the engine are cleared.</summary>
        public SlotStartActionBuilder AddClearLines()
        {
            return AddCustom(new FuncIntervalAction(() => _lines?.DrawableLines?.Clear(), true));
        }

        /// <summary>The spin sound starts looping.</summary>
        public SlotStartActionBuilder AddSlotStartSound()
        {
            var sound = _sounds?.GetStartSpinSound();
            return AddCustom(ReelsEngine.BaseGame.ActionPlans.Sounds.PlayLooping(sound?.ToSoundWrapper()));
        }

        /// <summary>Every reel of the engine starts as its builder says.</summary>
        public SlotStartActionBuilder AddReelsStart(Action<SingleReelStartActionBuilder, int> reelStart, BuildType buildType = BuildType.Parallel)
        {
            return AddExactReelsStart(Enumerable.Range(0, _engine.ReelConfig.ReelCount).ToArray(), reelStart, buildType);
        }

        /// <summary>The given reels start as their builders say.</summary>
        public SlotStartActionBuilder AddExactReelsStart(int[] reels, Action<SingleReelStartActionBuilder, int> reelStart,
            BuildType buildType = BuildType.Parallel)
        {
            var actions = new List<AbstractIntervalAction>();
            foreach (var reel in reels)
            {
                var builder = new SingleReelStartActionBuilder(_engine, reel, _spinConfig);
                reelStart(builder, reel);
                actions.Add(builder.Build());
            }
            // Reels start together unless asked for one after another; any kind but a series one starts them at once.
            return AddCustom(Join(actions, IsSeries(buildType) ? BuildType.Series : BuildType.Parallel));
        }

        public SlotStartActionBuilder AddSingleReelStart(int reel, Action<SingleReelStartActionBuilder, int> reelStart,
            BuildType buildType = BuildType.Parallel)
        {
            return AddExactReelsStart(new[] { reel }, reelStart, buildType);
        }

        private static bool IsSeries(BuildType buildType)
        {
            return buildType == BuildType.Series || buildType == BuildType.Sequence || buildType == BuildType.SeriesByReel;
        }
    }

    /// <summary>One reel's start built step by step: it speeds up (after its place's delay, where asked), and waits until it spins at speed.</summary>
    public class SingleReelStartActionBuilder : ActionBuilder<SingleReelStartActionBuilder>
    {
        private readonly ReelEngine _engine;
        private readonly int _reel;
        private bool _accelerated;

        public SingleReelStartActionBuilder(ReelEngine engine, int reel, ISpinConfig spinConfig)
            : base(BuildType.Series)
        {
            _engine = engine;
            _reel = reel;
            SpinConfig = spinConfig;
        }

        /// <summary>The engine's spin config the slot's builder was given.</summary>
        public ISpinConfig SpinConfig { get; }

        /// <summary>The reel speeds up to the speed (down the reel, or up for a negative direction) in that many milliseconds.</summary>
        public SingleReelStartActionBuilder AddStartSpin(float accelerationDuration, float speed, int direction = 1)
        {
            return AddCustom(new FuncIntervalAction(() =>
            {
                _accelerated = false;
                _engine.ReelAccelerated -= OnReelAccelerated;
                _engine.ReelAccelerated += OnReelAccelerated;
                _engine.Start(_reel, new Vector2D(0, speed * direction), accelerationDuration);
            }, true));
        }

        /// <summary>The reel starts (in the direction, as AddStartSpin takes it) after the delay between reels times its place, as the engine's plan starts reels one after another
        /// (with no delay, as 450's start names none, all at once).</summary>
        public SingleReelStartActionBuilder AddStartSpinWithDelayBetweenReels(float accelerationDuration, float speed, float delayBetweenReels = 0, int direction = 1)
        {
            return AddDelay(delayBetweenReels * _reel).AddStartSpin(accelerationDuration, speed, direction);
        }

        /// <summary>Waits until the reel told to start spins at speed.</summary>
        public SingleReelStartActionBuilder AddWaitReelAccelerated()
        {
            return AddCustom(new WaitUntilAction(() => _accelerated));
        }

        private void OnReelAccelerated(int reel)
        {
            if (reel != _reel)
                return;
            _accelerated = true;
            _engine.ReelAccelerated -= OnReelAccelerated;
        }
    }
}
