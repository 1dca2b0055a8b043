/*
 * Drives reel stops and the start of respins for a multi-engine slot. When symbol 14 shows on any
 * reel, all engines stop in parallel with the free-spin config. Otherwise they stop in series with
 * anticipation, a random voiceover and the lucky reel object. On the first respin, Run plays the
 * respin line action, clears the lines, announces that the scoops animation finished and waits for
 * the updatable component, holding the awaiter the whole time.
 */
using System;
using System.Linq;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.Actions.Lines;
using ZALVETIA.Machines.Slot.Actions.Stop;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Components.LandingAnimator;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;
using ZALVETIA.Machines.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.MultiEngine.ActivityDetectors.ReSpins;
using ZALVETIA.Machines.Slot.MultiEngine.Actions.Lines;
using ZALVETIA.Machines.Slot.Slot.Slot197.Scoops;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot197.Respins
{
    class Slot197ReSpinAnimationComponent : MultiEngineRespinFreeSpinAnimationComponent, IRunnerComponent
	{
        #region Constants
        /// <summary>
        /// Voiceover objects are named random_0 to random_4, because the upper bound of Next is
        /// exclusive.
        /// </summary>
        private const int RandomVoiceCount = 5;
        /// <summary>
        /// Symbol id whose presence on any view reel selects the respin stop path.
        /// </summary>
        private const int ScoopsScatterSymbol = 14;
        #endregion

        #region Fields
	    protected readonly ILandingAnimator[] LandingAnimators;
        private readonly Random _random = new Random();
	    private readonly IActivityReSpinDetector _detector;
	    private readonly IUpdatableComponent _updatable;
	    /// <summary>
	    /// Created in Initialize on the game's frame pulse; runs the respin line sequence in Run.
	    /// </summary>
	    private ActionLauncher _actionLauncher;
        /// <summary>
        /// Found by the id lucky_reel and passed to every regular stop action.
        /// </summary>
        private GameComponent _luckyReel; 
        #endregion

        #region Constructors
        public Slot197ReSpinAnimationComponent(ILandingAnimator[] landingAnimators,
            IActivityReSpinDetector detector,
            IUpdatableComponent updatable)
	    {
	        LandingAnimators = landingAnimators;
	        _detector = detector;
	        _updatable = updatable;
	    }
        #endregion

        #region Override and public methods
	    public override void Initialize()
	    {
	        base.Initialize();

            _luckyReel = MachineEnvironment.SlotScene.FindById("lucky_reel");

	        _actionLauncher = new ActionLauncher(MachineEnvironment.Game.FramePulse);
	    }

	    /// <summary>
	    /// No extra animation plays between the stop and the start of respins.
	    /// </summary>
	    protected override AbstractIntervalAction StopToBeginRespinsAnimation(SpinResponse current)
	    {
	        return new EmptyIntervalAction();
	    }

        protected override AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
		{
            // Landing animators get the response before either stop action is built.
            BaseLandingAnimator.ProcessResponse(GameStateMachine.Stop, LandingAnimators);

            return response.ViewReels.Any(x => x.Contains(ScoopsScatterSymbol)) ? 
                GetRespinSlotStopAction(soundModel) : 
                GetRegularSlotStopAction();
        }

	    private AbstractIntervalAction GetRespinSlotStopAction(IReelSoundModel soundModel)
	    {
	        return MultiEngineUtils.CreateAllEnginesParallelAction(_reelEngines, i =>
	        {
	            // Each engine stops with its own sub view reels and its free-spin config; the last
	            // argument is false here, while the regular path passes true.
	            return new SequentialAnticipatedSlotStopActionWithLandingAnimation(i, _reelEngines[i],
	                _responseHolder.SubViewReels[i],
	                _gameConfigs[i].FreeSpinConfig,
	                _gameConfigs[i].AnticipationConfig,
	                soundModel,
	                MachineEnvironment.AnticipatorActivator[i],
	                LandingAnimators, false);
	        });
	    }

	    private AbstractIntervalAction GetRegularSlotStopAction()
	    {
            return MultiEngineUtils.CreateAnticipationAllEnginesSeriesAction(_reelEngines, _gameConfigs,
                i => new Slot197AnticipatedSlotStopAction(i, _reelEngines[i],
                    _responseHolder.SubViewReels[i],
                    MultiEngineUtils.GetSpinConfig(_slotState, _gameConfigs[i]),
                    _gameConfigs[i].AnticipationConfig,
                    GetRegularSoundModel(),
                    MachineEnvironment.AnticipatorActivator[i],
                    LandingAnimators, true, GetRandomVoiceover(), _luckyReel));
		}

	    /// <summary>
	    /// A new pick is made each time a regular stop action is built, so engines may get
	    /// different voiceovers.
	    /// </summary>
	    private ISoundPlayerWrapper GetRandomVoiceover()
	    {
            int number = _random.Next(0, RandomVoiceCount);

	        return Utils.GetSoundWrapper(MachineEnvironment.SoundsScene.FindById($"random_{number}"));
	    }
        
        public async void Run(Awaiter<bool> awaiter)
	    {
	        // Only the first respin triggers the sequence; later calls return at once without
	        // touching the awaiter.
	        if (_detector.IsFirstReSpin(CurrentResponse, PreviousResponse))
	        {
	            // The added reference keeps the awaiter from completing until Release, after the
	            // lines and the update are done.
	            awaiter.AddRef();
	         
                var stop = BuildReSpinLineAction(CurrentResponse, MachineEnvironment.GameConfig.FreeSpinConfig);
                var hideLines = new ClearLinesAction(MachineEnvironment.LineRenderObject);

                // Lines are shown and then cleared in one sequence before the event is sent.
                await _actionLauncher.StartActionAsync(new SequenceInterval(stop, hideLines));

	            MachineEnvironment.EventAggregator.SendMessage<Slot197Events.ScoopsAnimationFinished>(null);

                await _updatable.UpdateAsync();

	            awaiter.Release();
	        } 
	    }

        public override void Dispose()
        {
            // Null when Initialize never ran.
            _actionLauncher?.Dispose();

            base.Dispose();
        }
        #endregion
	}
}
