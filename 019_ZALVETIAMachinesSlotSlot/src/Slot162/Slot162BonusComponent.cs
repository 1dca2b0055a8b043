/*
 * Changes the slot UI and spin state around a bonus round driven by Slot153 events. BonusStart
 * hides the paytable, jackpot and ways-indicator controls, and BonusEnd shows them again.
 * BonusFinish asks the game service for the current start-game state, retrying through the request
 * facade. It then copies free spins, bonus and progressive data from that state's last spin into
 * the response the Stop state holds. BonusFinished later reads the IsScatter flag set there to
 * decide whether to play the bubble effect.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot162
{
    using System;
    using System.Threading.Tasks;
    using ZALVETIA.Machines.Slot.Components;
    using ZALVETIA.Machines.Slot.ReelNetAPI.Providers;
    using ZALVETIA.Machines.Slot.SlotCommon.Slot153;
    using Evtero.Ext;
    using Evtero.Scene.V2;
    using ReelsEngine.V2ToV3Migration;
    using ReelsEngine.BaseGame.GameStateMachine.States;
    using Slots.Common;
    using Slots.Common.API.Model.Machine;
    using XLog;
    using SpinResult = Slots.Common.API.Model.Machine.SpinResult;

    internal class Slot162BonusComponent : ListenerSlotComponent,
        IListener<Slot153Events.BonusStart>,
        IListener<Slot153Events.BonusFinish>,
        IListener<Slot153Events.BonusEnd>,
        IListener<Events.SlotEvents.BonusFinished>
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("Slot162BonusComponent");

        /// <summary>
        /// These are looked up once in Initialize, so Initialize must run before any handler uses
        /// them.
        /// </summary>
        private SceneObject _jackpotButton;
        private SceneObject _waysIndicator;

        public override void Initialize()
        {
            base.Initialize();
            _jackpotButton = MachineEnvironment.SlotScene.FindById<SceneObject>("btn_jackpot");
            _waysIndicator = MachineEnvironment.SlotScene.FindById<SceneObject>("ways_indicator");
        }

        public void Handle(Slot153Events.BonusStart message)
        {
            HideButtons(true);
        }

        /// <summary>
        /// Toggles the footer paytable button, the jackpot button and the ways indicator together,
        /// so the three stay in step.
        /// </summary>
        private void HideButtons(bool hide)
        {
            MachineEnvironment.Footer.SlotFooter.PaytableButton.Hidden = hide;
            _jackpotButton.Hidden = hide;
            _waysIndicator.Hidden = hide;
        }

        public async void Handle(Slot153Events.BonusFinish message)
        {
            var bonusResult = await GetStartGameResponse();
            // A null result comes from a failed or cancelled request, and the current response is
            // then left untouched.
            if (bonusResult == null)
            {
                return;
            }

            // Fields of the response object the Stop state currently holds are overwritten in
            // place, so later readers of CurrentResponse see the bonus outcome.
            var spinResponse = GameStateMachine.Stop.CurrentResponse;
            var inernalSpinResult = SpinResponseProvider.ToInternalSpinRespone(bonusResult.lastSpinResult);

            spinResponse.FreeSpins = inernalSpinResult.FreeSpins;
            // This is derived from the copied list: for example, 3 free spins gives true and an
            // empty list gives false.
            spinResponse.IsScatter = inernalSpinResult.FreeSpins.Count > 0;
            spinResponse.IsBonus = inernalSpinResult.IsBonus;
            spinResponse.ProgressiveStates = inernalSpinResult.ProgressiveStates;
            spinResponse.ActiveGameZones = inernalSpinResult.ActiveGameZones;
        }

        public void Handle(Slot153Events.BonusEnd message)
        {
            HideButtons(false);
        }

        /// <summary>
        /// Repeats the state request while it fails. It returns null when the call is cancelled or
        /// throws any other exception, and logs only the second case.
        /// </summary>
        protected async Task<StartGameResponse> GetStartGameResponse()
        {
            StartGameResponse response = null;

            try
            {
                using (var ts = new System.Threading.CancellationTokenSource())
                {
                    response = await MachineEnvironment.RequestFacade.CallAndRepeatWhileFails(async () =>
                    {
                        var info = MachineEnvironment.GameInfo;

                        return await MachineEnvironment.GameService.StateAsync(info.gameSubTypeId);
                    }, ts.Token);
                }
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
            catch (Exception e)
            {
                Log.Error("Unable to get start game response: " + e.Message);
            }

            return response;
        }

        public void Handle(Events.SlotEvents.BonusFinished message)
        {
            // The condition uses the IsScatter value written by the BonusFinish handler.
            if (GameStateMachine.Stop.CurrentResponse.IsScatter)
            {
                var firework = MachineEnvironment.SlotScene.FindById<SceneObject>("beer_bubbles");
                firework.PostStateMachineEvent("play");
            }
        }
    }
}
