/*
 * Switches the info panel's scene state machine between its default, free spins and last spin
 * states and writes the free spins count into an optional counter text. GetPanelMode derives the
 * state, which is refreshed on game init, at each request and on free spins count updates. It is
 * reset to default when free spins end or a respin starts. Both scene objects are looked up once
 * in Initialize, which has to run before any handler.
 */
using ZALVETIA.Machines.Slot.Components;
using Events = ZALVETIA.Machines.Slot.Events;
using Evtero.Components;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using static ReelsEngine.EventArgs.FreeSpins;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot197
{
    internal class Slot197InfoPanelComponent : ListenerSlotComponent, IListener<End>, IListener<Events.RespinEvents.Start>,
        IListener<UpdateCount>
    {
        private const string InfoPanelName = "info_panel";
        private const string FreeSpinsCounterId = "fs_counter";
        
        protected const string DefaultModeStateId = "info_0";
        protected const string FreeSpinsStateId = "free_spins";
        protected const string LastSpinStateId = "last_spin";

        private GameComponent _infoPanel;
        private GameComponent _freeSpinsCounter;
        
        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.InitGame.ParamedEntered += OnInitGame;
            GameStateMachine.MakeRequest.ParamedEntered += OnMakeRequest;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.InitGame.ParamedEntered -= OnInitGame;
                GameStateMachine.MakeRequest.ParamedEntered -= OnMakeRequest;
            }

            base.Unsubscribe();
        }

        public override void Initialize()
        {
            base.Initialize();
            
            _infoPanel = MachineEnvironment.SlotScene.FindById<GameComponent>(InfoPanelName);
            _freeSpinsCounter = MachineEnvironment.SlotScene.FindById<GameComponent>(FreeSpinsCounterId);
        }

        protected virtual void OnInitGame(SpinResponse current, SpinResponse previous)
        {
            var newMode = GetPanelMode(current.FreeSpins.Count, CurrentResponse.ReSpinCount > 0);
            SetPanelMode(newMode, current.FreeSpins.Count);
        }

        protected virtual void OnMakeRequest(SpinResponse current, SpinResponse previous)
        {
            // When a request starts, this shows the count left over from the previous response;
            // with none left, the panel is not touched.
            var previousState = GetPanelMode(previous.FreeSpins.Count, previous.ReSpinCount > 0);
            
            if (previous.FreeSpins.Count > 0)
                SetPanelMode(previousState, previous.FreeSpins.Count);
        }

        public void Handle(End message)
        {
            SetPanelMode(DefaultModeStateId);
        }

        public void Handle(UpdateCount message)
        {
            var newMode = GetPanelMode(message.CurrentFreeSpins, CurrentResponse.ReSpinCount > 0);
            SetPanelMode(newMode, message.CurrentFreeSpins);
        }

        public virtual void Handle(Events.RespinEvents.Start message)
        {
            SetPanelMode(DefaultModeStateId);
        }

        /// <summary>
        /// Without a count the counter text is set to 0, as happens when free spins end and when a
        /// respin starts.
        /// </summary>
        protected void SetPanelMode(string state, int freespinsCount = 0)
        {
            if (_freeSpinsCounter != null)
                _freeSpinsCounter.GetFormattedTextLine().Text = freespinsCount.ToString();

            _infoPanel.PostStateMachineEvent(state);
        }
        
        /// <summary>
        /// Respin mode or zero free spins give the default state, exactly 1 gives last spin, and
        /// any other count gives free spins. For example, 3 free spins outside respins give
        /// free_spins, 1 gives last_spin, and 3 during a respin give info_0.
        /// </summary>
        protected virtual string GetPanelMode(int freeSpinsCount, bool isReSpinMode) =>
            freeSpinsCount == 0 | isReSpinMode ? DefaultModeStateId :
            freeSpinsCount == 1 ? LastSpinStateId : FreeSpinsStateId;
    }
}
