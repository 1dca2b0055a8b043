/*
 * Represents one board tile: a spot state machine plus a holder for whichever reward icon the tile
 * shows, selected by RewardType. The animate methods forward to the icon under that holder.
 * Disappear, RewardedState, Disable, Enable and FallFromSkyAsync check the current state before
 * sending an event, so calling them while already in the target state sends nothing.
 * InitializeComponents must run first, and the matching icon must already sit under the holder
 * before any animation.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.UI.Model.DragonRun.Models;
using JetBrains.Annotations;
using Evtero.Components;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Ext;

namespace ZALVETIA.Common.UI.Model.DragonRun.Tiles
{
    [DynamicSceneResource("DragonRun/Boards/spotStateMachine.object", SceneAspect.Portrait)]
    [NotUniquePerMoment(39)]
    public class TileUiControl : UiControl
    {
        public ContainerNode IconHolder => _spotsRewardHolder;

        /// <summary>
        /// Must match the kind of icon placed under the holder, because AnimateRewardWinAsync
        /// chooses which icon type to look up from this value.
        /// </summary>
        public DragonRunTileType RewardType;

        /// <summary>
        /// True only in the FallEnabled or enable states, so a tile in default, disable, disappear
        /// or rewarded reads false.
        /// </summary>
        public bool IsEnabled =>
            _spotStateMachine.IsInState(States.FallEnabled) || _spotStateMachine.IsInState(States.Enable);

        protected ControlNode _spotStateMachine;

        protected ColorCorrectionNode _spotsRewardHolder;

        public TileUiControl(AbstractNode root)
            : base(root)
        {
        }

        public Task AnimateRewardWinAsync(long value = 0)
        {
            // The parent's draw order is raised before the switch. For COIN and both sack types
            // the method returns with it still raised; for example, 5 becomes 6 and stays 6.
            Parent.DrawOrder++;

            switch (RewardType)
            {
                case DragonRunTileType.COIN:
                    // we pass "value" only for this type of board reward
                    return _spotsRewardHolder.GetFirstChild<CoinRewardIconUiControl>().AnimateAsync(value);

                case DragonRunTileType.MILESTONE_SACK:
                    return _spotsRewardHolder.GetFirstChild<MilestoneSackRewardIconUiControl>().AnimateAsync();

                case DragonRunTileType.ROUND_SACK:
                    return _spotsRewardHolder.GetFirstChild<RoundSackRewardIconUiControl>().AnimateAsync();
            }

            // before exiting the method need to revert the action!
            Parent.DrawOrder--;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Assumes the holder holds a ShieldRewardIconUiControl and makes no check of the tile's
        /// state first.
        /// </summary>
        public Task AnimateShieldAsync(ContainerNode flyAnimationTarget)
        {
            return _spotsRewardHolder.GetFirstChild<ShieldRewardIconUiControl>().AnimateFlyAsync(flyAnimationTarget);
        }

        public void Disappear()
        {
            if (!_spotStateMachine.IsInState(States.Disappear))
            {
                SpotStateMachine_Disappear();
            }
        }

        public void RewardedState()
        {
            if (!_spotStateMachine.IsInState(States.Rewarded))
            {
                SpotStateMachine_Rewarded();
            }
        }

        public void Disable()
        {
            // A tile that has disappeared or been rewarded is never moved back to disable, so
            // those states win over any later Disable call.
            if (!_spotStateMachine.IsInState(States.Disable) && !_spotStateMachine.IsInState(States.Disappear) &&
                !_spotStateMachine.IsInState(States.Rewarded))
            {
                SpotStateMachine_Disable();
            }
        }

        public Task FallFromSkyAsync()
        {
            // Only a tile still in default falls. From any other state the method sends nothing
            // and returns a completed task.
            if (_spotStateMachine.IsInState(States.Default))
                return _spotStateMachine.PostStateMachineEventAsync(States.FallEnabled);

            return Task.CompletedTask;
        }

        public void Enable()
        {
            // Only disappear and enable itself block this call, so a disabled or rewarded tile can
            // still be enabled again.
            if (!_spotStateMachine.IsInState(States.Enable) && !_spotStateMachine.IsInState(States.Disappear))
            {
                SpotStateMachine_Enable();
            }
        }

        public static class States
        {
            public const string Default = "default";

            public const string FallEnabled = "FallEnabled";

            public const string Enable = "enable";

            public const string Disappear = "disappear";

            public const string Disable = "disable";

            public const string Rewarded = "rewarded";
        }

        public void SpotStateMachine_Default()
        {
            _spotStateMachine.StateMachine.SendEvent(States.Default);
        }

        public void SpotStateMachine_FallEnabled()
        {
            _spotStateMachine.StateMachine.SendEvent(States.FallEnabled);
        }

        public void SpotStateMachine_Enable()
        {
            _spotStateMachine.StateMachine.SendEvent(States.Enable);
        }

        public void SpotStateMachine_Disappear()
        {
            _spotStateMachine.StateMachine.SendEvent(States.Disappear);
        }

        public void SpotStateMachine_Disable()
        {
            _spotStateMachine.StateMachine.SendEvent(States.Disable);
        }

        public void SpotStateMachine_Rewarded()
        {
            _spotStateMachine.StateMachine.SendEvent(States.Rewarded);
        }

        protected override void InitializeComponents()
        {
            _spotStateMachine = _sceneObject.FindById<ControlNode>("spotStateMachine");
            _spotsRewardHolder = _spotStateMachine.FindById<ColorCorrectionNode>("spotsRewardHolder");

            base.InitializeComponents();
        }
    }
}
