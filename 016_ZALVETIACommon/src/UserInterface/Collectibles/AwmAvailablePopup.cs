// Generated with Nodes.tt

using Evtero;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Fsm;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UserInterface.Collectibles {
    /// <summary>
    /// The popup is loaded from this scene resource, and the ids passed to FindById in
    /// InitializeComponents are looked up inside it.
    /// </summary>
    [SceneResource("Collectibles/AlwaysWinMachinePopup/sceneAWMFreeChestPopup@.object", SceneAspect.GameIndependent)]
    public class AwmAvailablePopup : PopupV3<Unit> {
        /// <summary>
        /// Root control of the popup scene and the parent under which the button is searched, so it
        /// has to be assigned before the button lookup.
        /// </summary>
        protected ControlNode _awmFreeChestPopup;
        protected ButtonNode _freeChestButton;
        
        /* start_declarations_excluded_from_generation */
        /* end_declarations_excluded_from_generation */
        
        public AwmAvailablePopup (ContainerNode node) : base(node) {
            /* start_constructor_excluded_from_generation */
            /* end_constructor_excluded_from_generation */
        }
        
        protected override void OnInitialize () {
            base.OnInitialize();
            /* start_on_initialize_excluded_from_generation_before */
            /* end_on_initialize_excluded_from_generation_before */

            
			_freeChestButton.Clicked += () => {
				// The popup result type is Unit, so closing carries no value; this click is the
				// only close path wired in this class.
				Close(Unit.Nothing);
			};

            
            /* start_on_initialize_excluded_from_generation_after */
            /* end_on_initialize_excluded_from_generation_after */
        }

        
        #region States

        /// <summary>
        /// Event names sent to the button's state machine.
        /// </summary>
        public static class States {
	        public const string Up = "up";
        }

        #endregion States
        
        #region Commands

        /// <summary>
        /// Sends "up" to the button's own state machine, separately from the Clicked handler wired
        /// in OnInitialize.
        /// </summary>
        public void FreeChestButton_Up() {
            _freeChestButton.StateMachine.SendEvent(States.Up);
        }

        #endregion Commands
        
        protected override void InitializeComponents() {
            var __node = _sceneObject;
	        _awmFreeChestPopup = __node.FindById<ControlNode>("awmFreeChestPopup");
	        // Searched under _awmFreeChestPopup rather than the scene root, so the button must be
	        // a descendant of that node.
	        _freeChestButton = _awmFreeChestPopup.FindById<ButtonNode>("freeChestButton");
			
            base.InitializeComponents();

            /* start_nodes_access_excluded_from_generation */
            /* end_nodes_access_excluded_from_generation */
        }
        
        /* start_local_methods_excluded_from_generation */
        /* end_local_methods_excluded_from_generation */
    }
}
