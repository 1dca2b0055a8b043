/*
 * Popup layout loaded from the declared scene resource that offers two choice buttons and reports
 * the picked index through SelectionPressed. InitializeComponents finds the FS_popups, items and
 * select_sound nodes, then the two item buttons inside items, before calling the base.
 * OnInitialize then lists item_0 and item_1 in that order and hooks their Clicked events. A click
 * disables both buttons before raising SelectionPressed. SetMode and the FSPopups_, Item and
 * SelectSound helpers send fixed event names to the state machines of these nodes, and
 * OnNavigateBack always returns false.
 */
using System;
using System.Collections.Generic;
using ZALVETIA.Common.UI.UserInterface.Popups;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.MiniGame
{
    [DynamicSceneResource(@"game451/slot/popups/choosefeature/bonusPopup.object")]
    public class Slot451MiniGamePopup : PopupV3Layout<Unit>
    {
        /// <summary>
        /// Event names sent to node state machines. N0 to N6 are the digit strings "0" to "6".
        /// </summary>
        public static class States
        {
            public const string N0 = "0";
            public const string N1 = "1";
            public const string N2 = "2";
            public const string N3 = "3";
            public const string N4 = "4";
            public const string N5 = "5";
            public const string N6 = "6";
            public const string Default = "default";
            public const string Up = "up";

            public const string Mute = "mute";
            public const string Play = "play";
        }

        /// <summary>
        /// Button order in this list defines the index passed to SelectionPressed.
        /// </summary>
        private IList<ButtonNode> _selectionButtons;

        /// <summary>
        /// Raised with 0 for item_0 and 1 for item_1.
        /// </summary>
        public event Action<int> SelectionPressed;

        protected ControlNode _fS_popups;
        protected ContainerNode _items;
        protected ControlNode _select_sound;
        protected ButtonNode _item_1;
        protected ButtonNode _item_0;
        
        public Slot451MiniGamePopup(ContainerNode node) : base(node)
        {
        }

        public override bool OnNavigateBack()
        {
            return false;
        }

        /// <summary>
        /// The mode id is posted as its decimal string, so mode 2 posts "2", the same string as
        /// States.N2.
        /// </summary>
        public void SetMode(int modeId)
        {
            _fS_popups.PostStateMachineEvent(modeId.ToString());
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // item_0 comes first, so its index is 0, and item_1's is 1.
            _selectionButtons = new List<ButtonNode>
            {
                _item_0, _item_1,
            };

            _selectionButtons.ForEach(b =>
            {
                // Each lambda captures its own button, so a click on item_1 passes item_1 and
                // gives index 1.
                b.Clicked += () => OnSelectionButtonPressed(b);
            });
        }

        private void OnSelectionButtonPressed(ButtonNode buttonNode)
        {
            // IndexOf returns the button's position in _selectionButtons.
            int selection = _selectionButtons.IndexOf(buttonNode);

            // Both buttons are disabled before the event fires, so subscribers run with the choice
            // already locked in the UI.
            DisableButtons();
            
            SelectionPressed?.Invoke(selection);
        }

        private void DisableButtons()
        {
            _selectionButtons.ForEach(b =>
            {
                b.Disabled = true;
            });
        }

        /// <summary>
        /// Each FSPopups_ method sends the matching state name straight to the FS_popups state
        /// machine, not through PostStateMachineEvent as SetMode does.
        /// </summary>
        public void FSPopups_0() { _fS_popups.StateMachine.SendEvent(States.N0); }

        public void FSPopups_1() { _fS_popups.StateMachine.SendEvent(States.N1); }

        public void FSPopups_2() { _fS_popups.StateMachine.SendEvent(States.N2); }

        public void FSPopups_3() { _fS_popups.StateMachine.SendEvent(States.N3); }

        public void FSPopups_4() { _fS_popups.StateMachine.SendEvent(States.N4); }

        public void FSPopups_5() { _fS_popups.StateMachine.SendEvent(States.N5); }

        public void FSPopups_6() { _fS_popups.StateMachine.SendEvent(States.N6); }

        public void FSPopups_Default() { _fS_popups.StateMachine.SendEvent(States.Default); }

        /// <summary>
        /// The Item and SelectSound helpers send "up", "mute" or "play" to the state machine of one
        /// node.
        /// </summary>
        public void Item1_Up() { _item_1.StateMachine.SendEvent(States.Up); }

        public void Item0_Up() { _item_0.StateMachine.SendEvent(States.Up); }

        public void SelectSound_Mute() { _select_sound.StateMachine.SendEvent(States.Mute); }

        public void SelectSound_Play() { _select_sound.StateMachine.SendEvent(States.Play); }

        /// <summary>
        /// The lookups run before base.InitializeComponents. items must be found first, because
        /// both item buttons are searched only inside that container.
        /// </summary>
        protected override void InitializeComponents()
        {
            _fS_popups = _sceneObject.FindById<ControlNode>("FS_popups");
            _items = _sceneObject.FindById<ContainerNode>("items");
            _select_sound = _sceneObject.FindById<ControlNode>("select_sound");
            _item_1 = _items.FindById<ButtonNode>("item_1");
            _item_0 = _items.FindById<ButtonNode>("item_0");
            base.InitializeComponents();
        }
    }
}
