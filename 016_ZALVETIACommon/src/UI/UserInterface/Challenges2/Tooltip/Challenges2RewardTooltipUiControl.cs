/*
 * Shows a reward tooltip with eight fixed slots, each with an icon placeholder and a text node,
 * and a state machine that picks how many slots are visible and whether the layout is up or down.
 * InitializeComponents finds every slot by id. OnInitialize then gathers the slots and the state
 * methods into four lists in slot order. SetRewardsCount selects a state from those lists by count
 * and direction, and AttachReward fills one slot by zero-based index.
 */
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALVETIA.Common.UI.UserInterface.Challenges2.Tooltip
{
    [DynamicSceneResource("DailyQuests/QuestItem/tooltip{Center}.object")]
    public class Challenges2RewardTooltipUiControl: UiControl
    {
        #region Fields

        /// <summary>
        /// Root node whose state machine receives every tooltip event; all eight item containers
        /// are looked up beneath it.
        /// </summary>
        protected ControlNode _tooltip;
        protected ContainerNode _item_1;
        protected ContainerNode _item_2;
        protected ContainerNode _item_3;
        protected ContainerNode _item_4;
        protected ContainerNode _item_5;
        protected ContainerNode _item_6;
        protected ContainerNode _item_7;
        protected ContainerNode _item_8;
        
        /// <summary>
        /// Text node of each slot, found under the id "txt" inside that slot's container.
        /// </summary>
        protected MultilineBitmapTextNode _item_1txt;
        protected MultilineBitmapTextNode _item_2txt;
        protected MultilineBitmapTextNode _item_3txt;
        protected MultilineBitmapTextNode _item_4txt;
        protected MultilineBitmapTextNode _item_5txt;
        protected MultilineBitmapTextNode _item_6txt;
        protected MultilineBitmapTextNode _item_7txt;
        protected MultilineBitmapTextNode _item_8txt;

        protected ContainerNode _item_1icon_placeholder;
        protected ContainerNode _item_2icon_placeholder;
        protected ContainerNode _item_3icon_placeholder;
        protected ContainerNode _item_4icon_placeholder;
        protected ContainerNode _item_5icon_placeholder;
        protected ContainerNode _item_6icon_placeholder;
        protected ContainerNode _item_7icon_placeholder;
        protected ContainerNode _item_8icon_placeholder;
        
        /// <summary>
        /// The four lists run in parallel: position i in each list belongs to slot i + 1, so all
        /// four must keep the same order and length.
        /// </summary>
        private IList<ContainerNode> _iconHolders;
        private IList<Action> _stateActions;
        private IList<Action> _stateDownActions;
        private IList<AbstractTextRendererNode> _textNodes;

        #endregion

        public Challenges2RewardTooltipUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        #region Overrides

        /// <summary>
        /// The lists copy the field values at this moment, so they are only useful if
        /// InitializeComponents has already filled the fields; a field that was still null would
        /// sit in the list as null.
        /// </summary>
        protected override void OnInitialize()
        {
            _iconHolders = new List<ContainerNode>()
            {
                _item_1icon_placeholder,
                _item_2icon_placeholder,
                _item_3icon_placeholder,
                _item_4icon_placeholder,
                _item_5icon_placeholder,
                _item_6icon_placeholder,
                _item_7icon_placeholder,
                _item_8icon_placeholder
            };

            // The method groups are bound to this instance, and each entry sends the matching
            // "item_n" event.
            _stateActions = new List<Action>()
            {
                Tooltip_Item1,
                Tooltip_Item2,
                Tooltip_Item3,
                Tooltip_Item4,
                Tooltip_Item5,
                Tooltip_Item6,
                Tooltip_Item7,
                Tooltip_Item8
            };

            // Each entry sends the matching "item_n_down" event, in the same slot order as the up
            // list.
            _stateDownActions = new List<Action>()
            {
                Tooltip_Item1Down,
                Tooltip_Item2Down,
                Tooltip_Item3Down,
                Tooltip_Item4Down,
                Tooltip_Item5Down,
                Tooltip_Item6Down,
                Tooltip_Item7Down,
                Tooltip_Item8Down
            };

            _textNodes = new List<AbstractTextRendererNode>()
            {
                _item_1txt,
                _item_2txt,
                _item_3txt,
                _item_4txt,
                _item_5txt,
                _item_6txt,
                _item_7txt,
                _item_8txt
            };
        }

        public void SetRewardsCount(int count, bool up)
        {
            // The direction only chooses between the "item_n" and "item_n_down" events; the count
            // works the same way for both.
            var actions = up ? _stateActions : _stateDownActions;
            // Counts above eight are capped, so count 10 becomes 8 and selects the last entry,
            // "item_8" or "item_8_down".
            count = Math.Min(count, actions.Count);
            // The count is 1-based: count 3 with up true invokes index 2, Tooltip_Item3. A count
            // of 0 or below gives a negative index, ElementAtOrDefault returns null, and no event
            // is sent, so the tooltip keeps its current state instead of going to "default".
            actions.ElementAtOrDefault(count - 1)?.Invoke();
        }

        public void AttachReward(UiControl rewardIcon, string rewardText, int index)
        {
            // Index 0 is slot 1, and only 0 to 7 find a slot; any other index returns null and the
            // method exits without changes.
            ContainerNode holder = _iconHolders.ElementAtOrDefault(index);
            AbstractTextRendererNode textNode = _textNodes.ElementAtOrDefault(index);
            // A slot whose nodes were not found in the scene is skipped the same way as an
            // out-of-range index.
            if (holder == null || textNode == null)
            {
                return;
            }

            // The icon and its text are written only as a pair, so a slot never gets one without
            // the other.
            holder.SetSingleChild(rewardIcon);
            textNode.TextRenderer.Text = rewardText;
        }

        #endregion

        #region Rewards

        /// <summary>
        /// SetRewardsCount never sends "default", so callers who want the empty state must call
        /// this themselves.
        /// </summary>
        public void Tooltip_Default()
        {
            _tooltip.StateMachine.SendEvent("default");
        }

        public void Tooltip_Item1()
        {
            _tooltip.StateMachine.SendEvent("item_1");
        }

        public void Tooltip_Item1Down()
        {
            _tooltip.StateMachine.SendEvent("item_1_down");
        }

        public void Tooltip_Item2()
        {
            _tooltip.StateMachine.SendEvent("item_2");
        }

        public void Tooltip_Item2Down()
        {
            _tooltip.StateMachine.SendEvent("item_2_down");
        }

        public void Tooltip_Item3()
        {
            _tooltip.StateMachine.SendEvent("item_3");
        }

        public void Tooltip_Item3Down()
        {
            _tooltip.StateMachine.SendEvent("item_3_down");
        }

        public void Tooltip_Item4()
        {
            _tooltip.StateMachine.SendEvent("item_4");
        }

        public void Tooltip_Item4Down()
        {
            _tooltip.StateMachine.SendEvent("item_4_down");
        }

        public void Tooltip_Item5()
        {
            _tooltip.StateMachine.SendEvent("item_5");
        }

        public void Tooltip_Item5Down()
        {
            _tooltip.StateMachine.SendEvent("item_5_down");
        }

        public void Tooltip_Item6()
        {
            _tooltip.StateMachine.SendEvent("item_6");
        }

        public void Tooltip_Item6Down()
        {
            _tooltip.StateMachine.SendEvent("item_6_down");
        }

        public void Tooltip_Item7()
        {
            _tooltip.StateMachine.SendEvent("item_7");
        }

        public void Tooltip_Item7Down()
        {
            _tooltip.StateMachine.SendEvent("item_7_down");
        }

        public void Tooltip_Item8()
        {
            _tooltip.StateMachine.SendEvent("item_8");
        }

        public void Tooltip_Item8Down()
        {
            _tooltip.StateMachine.SendEvent("item_8_down");
        }

        /// <summary>
        /// Only the constant names differ from the event strings; the methods above send the
        /// literals, so the two must be kept in step.
        /// </summary>
        public static class States
        {
            public const string Default = "default";
            public const string Item1 = "item_1";
            public const string Item1Down = "item_1_down";
            public const string Item2 = "item_2";
            public const string Item2Down = "item_2_down";
            public const string Item3 = "item_3";
            public const string Item3Down = "item_3_down";
            public const string Item4 = "item_4";
            public const string Item4Down = "item_4_down";
            public const string Item5 = "item_5";
            public const string Item5Down = "item_5_down";
            public const string Item6 = "item_6";
            public const string Item6Down = "item_6_down";
            public const string Item7 = "item_7";
            public const string Item7Down = "item_7_down";
            public const string Item8 = "item_8";
            public const string Item8Down = "item_8_down";
        }

        protected override void InitializeComponents()
        {
            _tooltip = _sceneObject.FindById<ControlNode>("tooltip");
            _item_1 = _tooltip.FindById<ContainerNode>("item_1");
            // Each slot's text and icon placeholder share the same ids, "txt" and
            // "icon_placeholder", in every slot, and are told apart only because each search runs
            // inside its own item container.
            _item_1txt = _item_1.FindById<MultilineBitmapTextNode>("txt");
            _item_2 = _tooltip.FindById<ContainerNode>("item_2");
            _item_2txt = _item_2.FindById<MultilineBitmapTextNode>("txt");
            _item_3 = _tooltip.FindById<ContainerNode>("item_3");
            _item_3txt = _item_3.FindById<MultilineBitmapTextNode>("txt");
            _item_4 = _tooltip.FindById<ContainerNode>("item_4");
            _item_4txt = _item_4.FindById<MultilineBitmapTextNode>("txt");
            _item_5 = _tooltip.FindById<ContainerNode>("item_5");
            _item_5txt = _item_5.FindById<MultilineBitmapTextNode>("txt");
            _item_6 = _tooltip.FindById<ContainerNode>("item_6");
            _item_6txt = _item_6.FindById<MultilineBitmapTextNode>("txt");
            _item_7 = _tooltip.FindById<ContainerNode>("item_7");
            _item_7txt = _item_7.FindById<MultilineBitmapTextNode>("txt");
            _item_8 = _tooltip.FindById<ContainerNode>("item_8");
            _item_8txt = _item_8.FindById<MultilineBitmapTextNode>("txt");
            // The placeholders are looked up after all item containers are assigned, because each
            // one is searched inside its container.
            _item_1icon_placeholder = _item_1.FindById<ContainerNode>("icon_placeholder");
            _item_2icon_placeholder = _item_2.FindById<ContainerNode>("icon_placeholder");
            _item_3icon_placeholder = _item_3.FindById<ContainerNode>("icon_placeholder");
            _item_4icon_placeholder = _item_4.FindById<ContainerNode>("icon_placeholder");
            _item_5icon_placeholder = _item_5.FindById<ContainerNode>("icon_placeholder");
            _item_6icon_placeholder = _item_6.FindById<ContainerNode>("icon_placeholder");
            _item_7icon_placeholder = _item_7.FindById<ContainerNode>("icon_placeholder");
            _item_8icon_placeholder = _item_8.FindById<ContainerNode>("icon_placeholder");
            // Base initialization runs after all twenty-five nodes are assigned.
            base.InitializeComponents();
        }
        #endregion
    }
}
