using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.Events;
using MoveToObject = Evtero.Ext.MoveToObject;

namespace ZALVETIA.Machines.Slot.Slot.Slot129.ProgressPanel
{
    /// <summary>
    /// Machine 129's progress panel's view (158's stands on it): each progress icon that lands (progressionIconId)
    /// plays its animation and sends the panel's ball from its cell to the panel (TargetTofly), one after another; once
    /// the balls are in (OnWinEnterActionDone) the bar and the prize pool show the new values, the prize its "win" when
    /// the bar is full. The ball ("progress_ball" in the game's scene) and the panel's nodes' names are invented.
    /// </summary>
    internal class Slot129ProgressPanelView : ProgressPanelViewWithBonus
    {
        protected readonly int _progressionIconId;
        protected readonly int _progressionSubstituteIconId;

        public Slot129ProgressPanelView(IEventAggregator eventAggregator, int progressionIconId, int progressionSubstituteIconId)
            : base(eventAggregator)
        {
            _progressionIconId = progressionIconId;
            _progressionSubstituteIconId = progressionSubstituteIconId;
        }

        protected override string PrizeName => "prize";

        protected override string CoinsTextName => "coins_txt";

        protected override string ValueTextName => "value_txt";

        protected override string ValueIconName => "value_icon";

        protected override string IndicatorName => "indicator";

        protected override string CoinsIconName => "coins_icon";

        /// <summary>Where the balls fly: the panel.</summary>
        protected virtual GameComponent TargetTofly => Panel;

        protected override void InitializeProgressBalls(GameComponent gameScene)
        {
            var ball = gameScene.BfSearch("progress_ball");
            ProgressBalls = ball == null ? new GameComponent[0] : new[] { ball };
        }

        public override Task IncrementProgress(int value, int size, double coins, List<IconIndex> icons)
        {
            _animEntities.Clear();
            var actions = new List<AbstractIntervalAction>();
            if (icons.Count > 0 && ProgressBalls.Length > 0)
            {
                actions.Add(new FuncIntervalAction(() => _eventAggregator?.SendMessageAsync(new SlotEvents.PopupIsOpened())));
                actions.AddRange(icons.ConvertAll(icon => GetFlyBallAction(icon, ProgressBalls[0])));
                actions.Add(new FuncIntervalAction(OnWinEnterActionDone));
            }

            actions.Add(new FuncIntervalAction(() => InitProgress(value, size, coins)));
            if (value >= size && Prize != null)
            {
                actions.Add(Prize.PostStateMachineEventAndWait("win"));
            }

            actions.AddRange(_animEntities.ConvertAll(StopEntityAction));
            return ActionLauncher.StartActionsAsync(actions);
        }

        /// <summary>The balls are in: the panel's indicator and coins' icon play "anim".</summary>
        protected virtual void OnWinEnterActionDone()
        {
            Indicator?.PostStateMachineEvent("anim");
            CoinsIcon?.PostStateMachineEvent("anim");
        }

        /// <summary>The stopped icon's animation, then the ball from its cell to the target; none where no icon stopped.</summary>
        protected virtual AbstractIntervalAction GetFlyBallAction(IconIndex icon, GameComponent progressBall)
        {
            var entity = MachineEnvironment.ReelEngine.GetStopedEntity(icon.Reel, icon.Line);
            if (entity == null)
            {
                return new EmptyIntervalAction(0);
            }

            _animEntities.Add(entity);
            return new SequenceInterval(
                GetIconAction(entity),
                new FuncIntervalAction(() => progressBall.PostStateMachineEvent("show")),
                new MoveToObject(progressBall as SceneObject, TargetTofly as SceneObject) { DurationInMilliseconds = 512 },
                new FuncIntervalAction(() => progressBall.PostStateMachineEvent("default")));
        }
    }
}
