/*
 * Keeps the Slot214 info panel on the right stage of a three-step progression: respin, then free
 * spin, then bonus. Each stage is tracked by a progress value that is complete at 20. On load the
 * panel is chosen from the start response, and after each spin Run plays an animated switch for
 * the highest stage completed on that spin. Spin requests with a wild on screen, bonus start and
 * matching free-spin start messages also switch the panel without animation.
 */
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot214;
using ZALVETIA.Machines.Slot.Slot.Slot214.Progress;
using ZALVETIA.Machines.Slot.SlotCommon.Slot153;
using ZALVETIA.Machines.Slot.Components;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.EventArgs;
using Slots.Common;
using System;
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Progress
{
    class Slot214InfoPanelComponent : ListenerSlotComponent, IRunnerComponent, IListener<Slot153Events.BonusStart>, IListener<FreeSpins.Start>
    {
        private const int ServerProgressiveSize = 20;
        /// <summary>
        /// These are indexes into the progressive id list passed in, which needs at least three
        /// entries.
        /// </summary>
        private const int RespinProgressiveId = 0;
        private const int FreespinProgressiveId = 1;
        private const int BonusProgressiveId = 2;

        private readonly int _slotId;
        private readonly int _modeId;
        private readonly int _wildIconId;
        private readonly IList<int> _progressiveIds;

        private Slot214InfoPanelController _infoPanelController;

        public Slot214InfoPanelComponent(int slotId, IList<int> progressiveIds, int wildIconId, int modeId)
        {
            _slotId = slotId;
            _modeId = modeId;
            _progressiveIds = progressiveIds;
            _wildIconId = wildIconId;
        }

        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.MakeRequest.ParamedEntered += CheckRespins;
        }

        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntered -= CheckRespins;
            }
            base.Unsubscribe();
        }

        public override void Initialize()
        {
            base.Initialize();
            _infoPanelController = new Slot214InfoPanelController(MachineEnvironment.SlotScene, $"info_panel_{_slotId}");
            SetInitialState(StartGameResponse);
        }

        public void Run(Awaiter<bool> awaiter)
        {
            ShowWinAnimations(CurrentResponse, PreviousResponse);
        }

        private void SetInitialState(SpinResponse response)
        {
            // Checks run from bonus down, so the highest completed stage wins. A complete bonus or
            // free-spin stage shows bonus info, a complete respin stage shows free-spin info, and
            // none complete shows respin info.
            if (IsCompeted(response, BonusProgressiveId))
            {
                _infoPanelController.ShowBonusInfo(true);
                return;
            }
            if (IsCompeted(response, FreespinProgressiveId))
            {
                _infoPanelController.ShowBonusInfo(false);
                return;
            }
            if (IsCompeted(response, RespinProgressiveId))
            {
                _infoPanelController.ShowFreespinInfo(false);
                return;
            }
            _infoPanelController.ShowRespinInfo(false);
        }

        private void CheckRespins(SpinResponse current, SpinResponse previous)
        {
            System.Collections.Generic.IList<IconIndex> wilds = current.FindIcons(_wildIconId);
            if (!wilds.IsNullOrEmpty())
            {
                // A wild on the requested spin switches the panel to free-spin info without
                // animation.
                _infoPanelController.ShowFreespinInfo(false);
            }
        }

        private void ShowWinAnimations(SpinResponse current, SpinResponse previous = null)
        {
            // Uses the same bonus-first order as SetInitialState, but animates and shows the stage
            // that just completed.
            if (IsCompetedOnSpin(current, previous, BonusProgressiveId))
            {
                _infoPanelController.ShowBonusInfo(true);
                return;
            }
            if (IsCompetedOnSpin(current, previous, FreespinProgressiveId))
            {
                _infoPanelController.ShowFreespinInfo(true);
                return;
            }
            if (IsCompetedOnSpin(current, previous, RespinProgressiveId))
            {
                _infoPanelController.ShowRespinInfo(true);
            }
        }

        private bool IsCompetedOnSpin(SpinResponse current, SpinResponse previous, int id)
        {
            // True only on the spin that reaches the size: previous 19 and current 20 counts,
            // previous 20 and current 20 does not, and a null previous never does.
            return previous != null && previous.GetProgressValue(_progressiveIds[id]) < ServerProgressiveSize &&
                   IsCompeted(current, id);
        }

        private bool IsCompeted(SpinResponse response, int id)
        {
            // Uses exact equality, so any value other than 20 is not complete.
            return response.GetProgressValue(_progressiveIds[id]) == ServerProgressiveSize;
        }

        public void Handle(Slot153Events.BonusStart message)
        {
            _infoPanelController.ShowRespinInfo(false);
        }

        public void Handle(FreeSpins.Start message)
        {
            // Free spins of other modes leave the panel unchanged.
            if (message.FreeSpinModeId == _modeId)
            {
                _infoPanelController.ShowBonusInfo(false);
            }
        }
    }
}
