/*
 * Builds the action that stops all reel engines at the end of a regular spin. GetAction runs one
 * stop action per engine in parallel, staggered by the configured single-reel stop delay. Each
 * stop action plays the reel stop sound, stops its engine on reels from the current spin response,
 * and waits for the engine to finish stopping.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Slot.DynamicReelEngines;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.MultiEngine;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot424.DynamicReelEngines
{
    public class Slot424DynamicReelEnginesStopRegularSpinActionProvider : ISlotActionProvider
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;

        private readonly IMultiReelEngine _multiReelEngine;
        private readonly DynamicReelEnginesConfig _dynamicReelEnginesConfig;
        private readonly Shared.Slot.Config.DefaultParamsConfig _paramsConfig;
        private readonly Core.Sounds.IReelSoundModel _soundModel;

        public Slot424DynamicReelEnginesStopRegularSpinActionProvider(DynamicReelEnginesConfig dynamicReelEnginesConfig, Shared.Slot.Config.DefaultParamsConfig paramsConfig,
            Core.Sounds.IReelSoundModel soundModel, IMultiReelEngine multiReelEngine, IResponseProvider<SpinResponse> responseProvider)
        {
            _dynamicReelEnginesConfig = dynamicReelEnginesConfig;
            _paramsConfig = paramsConfig;
            _soundModel = soundModel;
            _multiReelEngine = multiReelEngine;
            _responseProvider = responseProvider;
        }

        public AbstractIntervalAction GetAction()
        {
            // This delay spaces the engines' stops apart inside the parallel action.
            var stopEnginesDelay = _dynamicReelEnginesConfig.SingleReelStopDelay;
            return MultiEngineUtils.CreateAllEnginesParallelActionWithDelay(_multiReelEngine.ReelEngines, GetSingleStopAction, stopEnginesDelay);
        }

        public AbstractIntervalAction GetSingleStopAction(int engineIndex)
        {
            // This uses integer division by ReelCount - 1. With ReelCount 5, engines 0 to 3 read
            // ViewReels[0] and engine 4 reads ViewReels[1]. ReelCount must be above 1, because 1
            // makes the divisor zero.
            var reelPosition = engineIndex / (_paramsConfig.ReelCount - 1);
            return new SlotStopActionBuilder(_multiReelEngine.ReelEngines[engineIndex], _soundModel, BuildType.ALLOW_SKIP)
                .AddReelStopSound()
                .AddReelStopAction(
                    (rb, reelIndex) =>
                    {
                        // Current is read when this stop step runs, not when the action is built.
                        // The response of the spin being stopped is what lands, while reelPosition
                        // was fixed at build time.
                        rb.AddReelStop(_responseProvider.Current.ViewReels[reelPosition]);
                    }, BuildType.FORCE_SKIP)
                .AddWaitSlotStop()
                .Build();
        }
    }
}
