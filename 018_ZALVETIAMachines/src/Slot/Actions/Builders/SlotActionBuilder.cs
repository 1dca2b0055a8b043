using System;
using System.Collections.Generic;
using Evtero.Actions;
using Evtero.Actions.Interval;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Shared.Slot.Scene.Reel;

namespace ZALVETIA.Machines.Slot.Actions
{
    /// <summary>A spin's stop whose reels are each built by a reel's builder.</summary>
    public interface ISlotActionBuilder<TReelBuilder>
    {
        ISlotActionBuilder<TReelBuilder> AddReelsStop(Action<TReelBuilder, int> reelStop);
    }

    /// <summary>
    /// A spin's stop over the reels of several engines, built step by step: the reels of every engine in turn,
    /// numbered across the engines (as the answer's view gives them reel by reel), each stopped as its builder
    /// says, one after another; the stop ends once every reel told to stop has landed. The spin's config, sounds
    /// and engines it is given are not read: the reels' builders add the stop's delays and sounds.
    /// </summary>
    public class SlotActionBuilder : ActionBuilder<SlotActionBuilder>, ISlotActionBuilder<SingleReelStopActionBuilder>
    {
        private readonly IReelStop[] _reels;
        private readonly List<IReelAnticipator> _anticipators = new List<IReelAnticipator>();
        private int _reelsToLand;

        public SlotActionBuilder(ISpinConfig spinConfig, IReelStop[] reels, IReelSoundModel sounds, IMultiReelEngine multiReelEngine)
            : base(BuildType.Series)
        {
            _reels = reels;
        }

        public ISlotActionBuilder<SingleReelStopActionBuilder> AddReelsStop(Action<SingleReelStopActionBuilder, int> reelStop)
        {
            var actions = new List<AbstractIntervalAction>();
            var index = 0;
            foreach (var engine in _reels)
            {
                for (var reel = 0; reel < engine.ReelConfig.ReelCount; reel++, index++)
                {
                    var builder = new SingleReelStopActionBuilder(engine, reel, _anticipators);
                    reelStop(builder, index);
                    actions.Add(builder.Build());
                    _reelsToLand++;
                }
            }

            return AddCustom(Join(actions, BuildType.Series));
        }

        /// <summary>The stop as built, then a wait until every reel told to stop has landed.</summary>
        public override AbstractIntervalAction Build()
        {
            var landed = 0;
            void OnReelStopped(int reel) => landed++;
            var listen = new FuncIntervalAction(() =>
            {
                foreach (var engine in _reels)
                    engine.ReelStoped += OnReelStopped;
            }, true);
            var wait = new WaitUntilAction(() => landed >= _reelsToLand);
            var stopListening = new FuncIntervalAction(() =>
            {
                foreach (var engine in _reels)
                    engine.ReelStoped -= OnReelStopped;
            }, true);
            return new SeriesAction(listen, base.Build(), wait, stopListening);
        }
    }
}
