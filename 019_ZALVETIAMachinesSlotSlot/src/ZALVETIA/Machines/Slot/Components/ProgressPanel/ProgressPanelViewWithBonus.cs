using System.Collections.Generic;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Components.ProgressPanel
{
    /// <summary>
    /// A progress panel's scene whose full bar starts a bonus: beside the bar's nodes, its indicator and
    /// coins' icon (each playing "anim" as the bar or the pool grows) and the balls a machine finds in the
    /// game's scene; once the bonus is over, the panel shows where the bar starts over.
    /// </summary>
    public abstract class ProgressPanelViewWithBonus : ProgressPanelView
    {
        protected ProgressPanelViewWithBonus(IEventAggregator eventAggregator) : base(eventAggregator)
        {
        }

        protected abstract string IndicatorName { get; }

        protected abstract string CoinsIconName { get; }

        protected GameComponent Indicator { get; private set; }

        protected GameComponent CoinsIcon { get; private set; }

        protected GameComponent[] ProgressBalls { get; set; } = new GameComponent[0];

        public override void Initialize(ProgressPanelViewParameters parameters)
        {
            base.Initialize(parameters);
            Indicator = Panel?.BfSearch<GameComponent>(IndicatorName);
            CoinsIcon = Panel?.BfSearch<GameComponent>(CoinsIconName);
            InitializeProgressBalls(parameters.GameScene);
        }

        public override async System.Threading.Tasks.Task IncrementProgress(int value, int size, double coins, List<IconIndex> icons)
        {
            await base.IncrementProgress(value, size, coins, icons);
            Indicator?.PostStateMachineEvent("anim");
            CoinsIcon?.PostStateMachineEvent("anim");
        }

        /// <summary>The bar after the bonus: a full bar starts over at 0.</summary>
        public virtual void BonusFinished(int value, int size, double coins, List<IconIndex> icons)
        {
            InitProgress(value == size ? 0 : value, size, coins);
        }

        protected virtual void InitializeProgressBalls(GameComponent gameScene)
        {
        }
    }
}
