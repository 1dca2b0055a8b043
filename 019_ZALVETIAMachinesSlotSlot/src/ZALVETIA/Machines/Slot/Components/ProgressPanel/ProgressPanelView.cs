using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Entities;
using Evtero.Ext;
using ReelsEngine.BaseGame;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.Components.ProgressPanel
{
    /// <summary>
    /// A progress panel's scene (V2 or V3), its nodes found by name: the panel ("progress_bar_holder") in the
    /// game's scene, in it the bar ("progress_box"), the prize, the coins' text and the value's text and icon,
    /// each machine naming its own. The bar shows the value of its size (a maximum of size + 1), the value
    /// text "value/size"; a growth plays each progress icon's animation on the reels, then shows the new
    /// values, the prize's "win" when the bar is full, and stops the icons.
    /// </summary>
    public abstract class ProgressPanelView : IProgressPanelView
    {
        public string PanelName { get; private set; } = "progress_bar_holder";
        public const string ProgressName = "progress_box";

        protected readonly IEventAggregator _eventAggregator;
        protected readonly List<Entity> _animEntities = new List<Entity>();

        protected ProgressPanelView(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        protected abstract string PrizeName { get; }

        protected abstract string CoinsTextName { get; }

        protected abstract string ValueTextName { get; }

        protected abstract string ValueIconName { get; }

        protected MachineEnvironment MachineEnvironment { get; private set; }

        protected ActionLauncher ActionLauncher { get; private set; }

        protected GameComponent Panel { get; private set; }

        protected GameComponent Progress { get; private set; }

        protected GameComponent Prize { get; private set; }

        protected GameComponent CoinsTxt { get; private set; }

        protected GameComponent ValueTxt { get; private set; }

        protected GameComponent ValueIcon { get; private set; }

        /// <summary>The panel under another name than its default.</summary>
        public ProgressPanelView WithName(string name)
        {
            PanelName = name;
            return this;
        }

        public virtual void Initialize(ProgressPanelViewParameters parameters)
        {
            MachineEnvironment = parameters.MachineEnvironment;
            ActionLauncher = new ActionLauncher(parameters.FramePulse);
            FindPanel(parameters.GameScene);
            Progress = Panel?.BfSearch<GameComponent>(ProgressName);
            Prize = Panel?.BfSearch<GameComponent>(PrizeName);
            CoinsTxt = Panel?.BfSearch<GameComponent>(CoinsTextName);
            ValueTxt = Panel?.BfSearch<GameComponent>(ValueTextName);
            ValueIcon = Panel?.BfSearch<GameComponent>(ValueIconName);
        }

        /// <summary>
        /// Finds the panel in the game's scene: as the view initializes, and before, as the game starts (a free
        /// spins' recovery told as it starts locks or hides the panel before the components initialize).
        /// </summary>
        public void FindPanel(GameComponent gameScene)
        {
            Panel = gameScene.FindById<GameComponent>(PanelName);
        }

        public virtual void InitProgress(int value, int size, double coins)
        {
            ShowValues(value, size, coins);
        }

        public virtual Task IncrementProgress(int value, int size, double coins, List<IconIndex> icons)
        {
            _animEntities.Clear();
            var actions = new List<AbstractIntervalAction>();
            var iconActions = new List<AbstractIntervalAction>();
            foreach (var icon in icons)
            {
                var entity = MachineEnvironment.ReelEngine.GetStopedEntity(icon.Reel, icon.Line);
                if (entity != null)
                {
                    _animEntities.Add(entity);
                    iconActions.Add(GetIconAction(entity));
                }
            }

            if (iconActions.Count > 0)
            {
                actions.Add(new FuncIntervalAction(() => _eventAggregator?.SendMessageAsync(new SlotEvents.PopupIsOpened())));
                actions.Add(new ParallelInterval(iconActions.ToArray()));
            }

            actions.Add(new FuncIntervalAction(() => ShowValues(value, size, coins)));
            if (value >= size && Prize != null)
            {
                actions.Add(Prize.PostStateMachineEventAndWait("win"));
            }

            actions.AddRange(_animEntities.Select(StopEntityAction));
            return ActionLauncher.StartActionsAsync(actions);
        }

        /// <summary>Shown: "show"; locked (as in free spins): "lock".</summary>
        public virtual void SetActive(bool isEnable)
        {
            Panel.PostStateMachineEvent(isEnable ? "show" : "lock");
        }

        public virtual void Skip()
        {
            ActionLauncher?.End();
        }

        /// <summary>The stopped progress icon's sound and animation, waited out.</summary>
        protected virtual AbstractIntervalAction GetIconAction(Entity entity)
        {
            return ProgressPanelHelper.GetStartIconAction(MachineEnvironment, entity);
        }

        protected AbstractIntervalAction StopEntityAction(Entity entity)
        {
            return new FuncIntervalAction(() => MachineEnvironment.ReelEngine.StopAnimation(entity, string.Empty));
        }

        protected void SetValueText(int value, int size)
        {
            ValueTxt?.ChangeText($"{value}/{size}");
        }

        private void ShowValues(int value, int size, double coins)
        {
            Progress?.GetNumeric().SetValues(0, value, size + 1);
            SetValueText(value, size);
            CoinsTxt?.ChangeText(StringFormater.StringSeparatedByCommaFromNumber(coins));
        }
    }
}
