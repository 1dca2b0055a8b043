/*
 * Renders the Halloween progress panel. The name properties tell the base view which scene objects
 * to bind. Show, Lock and Hide post matching state-machine events to the panel. GetIconAction
 * builds the per-icon sequence that turns a collected icon into the empty icon. BonusFinished
 * resets the bar and texts after a bonus.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Ext;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame;
using ReelsEngine.Components;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using Slots.Common;

using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenProgressPanelView : ProgressPanelViewWithBonus
    {
        private readonly int _emptyIcon;

        protected override string PrizeName => "castle";
        protected override string IndicatorName => "witch";
        protected override string CoinsTextName => "totalwin_txt";
        protected override string CoinsIconName  => "totalwin_coin";
        protected override string ValueTextName  => "points_txt";
        protected override string ValueIconName  => "totalwin_pumpkin";
        
        public HalloweenProgressPanelView(IEventAggregator eventAggregator, int emptyIcon) : base(eventAggregator)
        {
            _emptyIcon = emptyIcon;
        }

        protected override void InitializeProgressBalls(GameComponent gameScene)
        {
            // Every object with the id progressive_particles becomes a progress ball, in the order
            // FindAllById returns them.
            ProgressBalls = gameScene.FindAllById<SceneObject>("progressive_particles").ToArray();
        }
        
        public void Show()
        {
            Panel.PostStateMachineEvent("show");
        }
        
        public void Lock()
        {
            Panel.PostStateMachineEvent("lock");
        }
        
        public void Hide()
        {
            Panel.PostStateMachineEvent("hide");
        }

        protected override AbstractIntervalAction GetIconAction(Entity entity)
        {
            var iconModel = MachineEnvironment.IconModel;
            // Takes the animated empty icon's action stored under the empty-string key; its
            // duration is used below so the sequence lasts as long as that animation.
            var emptyIcon = iconModel.Icon(_emptyIcon, true).GetActions()[string.Empty];
            var sound = iconModel.GetIconSound(_emptyIcon);
            var emptyIconDuration = emptyIcon.DurationInMilliseconds;
            var drawableIndex = MachineEnvironment.ReelEngine.EntitiesEngine.GetComponentIndex(ComponentNames.DrawableIndex);
            // The steps run in this order: play the sound, switch the entity's drawable to the
            // empty icon, start its animation, then wait. The sound is skipped when GetIconSound
            // returned null.
            return new SequenceInterval(
                new FuncIntervalAction(() => sound?.Play()),
                new FuncIntervalAction(() => entity.Set(drawableIndex, _emptyIcon)),
                new FuncIntervalAction(() => MachineEnvironment.ReelEngine.StartAnimation(entity, string.Empty)),
                new EmptyIntervalAction(emptyIconDuration));
        }

        public override void BonusFinished(int value, int size, double coins, List<IconIndex> icons)
        {
            // A full bar restarts at zero; for example, value 10 with size 10 gives step 0, while
            // value 4 with size 10 gives step 4.
            var step = value == size ? 0 : value;
            var actionAll = new FuncIntervalAction(() =>
            {
                Progress.GetNumeric().SetValues(0, step, size + 1);
                SetValueText(step, size);
                // coins.ToString() uses the current culture and no number grouping.
                CoinsTxt.GetFormattedTextLine().Text = coins.ToString();
                Indicator.PostStateMachineEvent("anim");
            });

            // Started without awaiting, so BonusFinished returns before these updates apply.
            ActionLauncher.StartActionAsync(actionAll);
        }
    }
}
