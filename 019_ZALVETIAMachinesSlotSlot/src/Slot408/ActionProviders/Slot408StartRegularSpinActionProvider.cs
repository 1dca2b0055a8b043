/*
 * Builds the action that starts a regular spin. With fast spin enabled it returns a single
 * fast-spin start action on the first lines object. Otherwise it first updates the free-spin
 * counter when the free-spin condition holds, then clears lines, plays the start sound and spins
 * up the reels with the regular spin config, waiting for each reel to reach speed.
 */
using ReelsEngine.BaseGame.Config;
using ZALVETIA.Machines.Core.Conditions;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Core.Sounds;
using ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Actions;
using ZALVETIA.Machines.Shared.Slot.FastSpin.Provider;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Footer;
using ZALVETIA.Machines.Slot.Slot.Slot408.Conditions;
using ZALVETIA.Machines.Slot.Slot.Slot408.Providers;
using Evtero.Actions;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot408.ActionProviders
{
    internal class Slot408StartRegularSpinActionProvider : ISlotActionProvider
    {
        private const int BaseGameIndex = 0;
        
        private readonly ISlot408EngineProvider _engineProvider;
        private readonly IGameConfig _gameConfig;
        private readonly IReelSoundModel _soundModel;
        private readonly IMultiEngineReelsLinesObject _linesObject;
        private readonly IResponseCondition<SpinResponse> _freeSpinCondition;
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly ISpinStopFooter _footer;
        private readonly ICondition _isFastSpinEnabled;
        private readonly FastSpinDataProvider _fastSpinDataProvider;

        public Slot408StartRegularSpinActionProvider(IGameConfig gameConfig, IReelSoundModel soundModel, 
            IMultiEngineReelsLinesObject linesObject, IConditionProvider conditionProvider, 
            IResponseProvider<SpinResponse> responseProvider, ISpinStopFooter footer, 
            ISlot408EngineProvider engineProvider, FastSpinDataProvider fastSpinDataProvider)
        {
            _gameConfig = gameConfig;
            _soundModel = soundModel;
            _linesObject = linesObject;
            _responseProvider = responseProvider;
            _footer = footer;
            _engineProvider = engineProvider;
            _fastSpinDataProvider = fastSpinDataProvider;
            // Conditions are resolved by name once at construction and queried on each GetAction
            // call.
            _freeSpinCondition = conditionProvider.GetCondition<IResponseCondition<SpinResponse>>("IsFreeSpinMode");
            _isFastSpinEnabled = conditionProvider.GetCondition<ICondition>("IsFastSpinEnabled");
        }

        public AbstractIntervalAction GetAction()
        {
            if (_isFastSpinEnabled.IsSatisfied())
            {
                // The engine is cast to the concrete ReelEngine, which throws InvalidCastException
                // for any other engine implementation. This fast path skips the free-spin counter
                // update.
                return new StartFastSpinAction(
                    _fastSpinDataProvider,
                    (ZALVETIA.Machines.Core.ReelEngine)_engineProvider.GetEngine(),
                    _linesObject.MultiLinesRenderObjects[0],
                    _soundModel.GetStartSpinSound(),
                    _gameConfig.RegularSpinConfig);
            }

            // The counter update runs first and the start sequence follows, as one series. Both
            // paths use only the first lines render object, so at least one must exist.
            return new SeriesAction(
                UpdateFreeSpinCounter(),
                new SlotStartActionBuilder(_engineProvider.GetEngine(), 
                        _soundModel, 
                        _linesObject.MultiLinesRenderObjects[0], 
                        _gameConfig.RegularSpinConfig, 
                        BuildType.BaseGame)
                    .AddClearLines()
                    .AddSlotStartSound()
                    .AddReelsStart((b, i) =>
                    {
                        // Each reel accelerates over the configured duration to the configured
                        // speed. The next step waits until the reel is at speed before the
                        // sequence continues.
                        b.AddStartSpin(_gameConfig.RegularSpinConfig.AccelerationDuration,
                                _gameConfig.RegularSpinConfig.SpinSpeed, 1)
                            .AddWaitReelAccelerated();
                    }, BuildType.BaseGame)
                    .Build());
        }

        private AbstractIntervalAction UpdateFreeSpinCounter()
        {
            // The condition is checked against the current and previous responses when the action
            // is built. If it fails, a zero-length empty action keeps the series shape.
            if (!_freeSpinCondition.IsSatisfied(_responseProvider.Current, _responseProvider.Previous))
                return new EmptyIntervalAction(0);

            // Shows one spin fewer than CurrentFreeSpins, read when the action runs, along with
            // the response's multiplier. For example, CurrentFreeSpins 5 of TotalFreeSpins 10
            // shows 4 of 10.
            return new FuncIntervalAction(
                () => _footer.SetFreeSpinsCounter(_responseProvider.Current.CurrentFreeSpins - 1,
                    _responseProvider.Current.TotalFreeSpins,
                    _responseProvider.Current.IncreasingFreeSpinMultiplier),
                true);
        }
    }
}
