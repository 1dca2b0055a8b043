using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Actions.Sounds;
using ReelEngine = ZALVETIA.Machines.Core.ReelEngine;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin.Actions
{
    /// <summary>
    /// An engine's spin started fast: its win lines cleared, its spin sound looping, and, where the fast spin
    /// feature is on, every reel at once (else one after another, as the spin's config staggers them), each at the
    /// spin's speed; done when the reels have reached it. Built as it begins.
    /// </summary>
    public class StartFastSpinAction : GCFriendlyLazyAction
    {
        public StartFastSpinAction(FastSpinDataProvider fastSpinDataProvider, ReelEngine engine, IReelsLinesObject lines,
            SoundPlayerNode startSpinSound, ISpinConfig spinConfig)
            : base(() => Build(fastSpinDataProvider, engine, lines, startSpinSound, spinConfig))
        {
        }

        private static AbstractIntervalAction Build(FastSpinDataProvider fastSpinDataProvider, ReelEngine engine, IReelsLinesObject lines,
            SoundPlayerNode startSpinSound, ISpinConfig spinConfig)
        {
            var delayBetweenReels = fastSpinDataProvider.IsFastSpinFeatureEnabled ? 0 : spinConfig.SpinStartDelay;
            return new SlotStartActionBuilder(engine, null, lines, spinConfig)
                .AddClearLines()
                .AddCustom(new PlaySoundLoopedAction(startSpinSound))
                .AddReelsStart((reel, index) => reel
                    .AddStartSpinWithDelayBetweenReels(spinConfig.AccelerationDuration, spinConfig.SpinSpeed, delayBetweenReels)
                    .AddWaitReelAccelerated())
                .Build();
        }
    }
}
