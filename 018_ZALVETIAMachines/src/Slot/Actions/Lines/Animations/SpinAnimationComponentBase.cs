using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.Config;
using ReelsEngine.BaseGame.ReelNetAPI;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.Components;

namespace ZALVETIA.Machines.Slot.Actions.Lines.Animations
{
    /// <summary>
    /// What the spin animation components share: they put the animations of their part of a spin (start, stop, wins)
    /// on the game state machine's transitions, built from the slot's configs, sounds, reels and lines when the
    /// transition runs.
    /// </summary>
    public abstract class SpinAnimationComponentBase : SlotComponent
    {
        protected List<int> _wildsIconsIndexes;
        protected List<int> _bonusIconsIndexes;
        protected List<int> _scatterIconsIndexes;
        protected SlotStateProvider _slotState;

        protected BaseActionPlanBuilder ActionPlanBuilder => MachineEnvironment.GetActionPlanBuilder<BaseActionPlanBuilder>();

        public override void Initialize()
        {
            base.Initialize();
            _slotState = MachineEnvironment.SlotState;
            _wildsIconsIndexes = MachineEnvironment.SlotParams.WildIcons.Select(icon => icon.IconIndex).ToList();
            _bonusIconsIndexes = MachineEnvironment.SlotParams.BonusIcons.Select(icon => icon.IconIndex).ToList();
            _scatterIconsIndexes = MachineEnvironment.SlotParams.ScatterIcons.Select(icon => icon.IconIndex).ToList();
            if (GameStateMachine != null)
            {
                CreateAnimations();
            }
        }

        /// <summary>Puts the component's animations on the state machine's transitions.</summary>
        protected abstract void CreateAnimations();

        protected IReelSoundModel GetRegularSoundModel() => MachineEnvironment.RegularSpinSoundModel;

        protected ISpinConfig GetRegularSpinConfig() => MachineEnvironment.GameConfig.RegularSpinConfig;

        /// <summary>The reels start spinning (lines and wilds cleared, the spin sound looping).</summary>
        protected virtual AbstractIntervalAction CreateStartSpinAnimation()
        {
            return CreateStartSpinAnimation(GetRegularSpinConfig());
        }

        protected virtual AbstractIntervalAction CreateStartSpinAnimation(ISpinConfig spinConfig)
        {
            return ActionPlanBuilder.BuildStartSpinPlan(spinConfig, GetRegularSoundModel(), MachineEnvironment.GameConfig.AnticipationConfig);
        }

        protected virtual AbstractIntervalAction CreateSlotStopAction(SpinResponse response)
        {
            return CreateSlotStopAction(response, GetRegularSpinConfig(), GetRegularSoundModel());
        }

        /// <summary>The reels stop on the response's icons (with anticipation where the config asks for it).</summary>
        protected virtual AbstractIntervalAction CreateSlotStopAction(SpinResponse response, ISpinConfig spinConfig, IReelSoundModel soundModel)
        {
            return ActionPlanBuilder.CheckAnticipationsBehavior(response.ViewReels, MachineEnvironment.GameConfig.AnticipationConfig,
                spinConfig, soundModel);
        }
    }
}
