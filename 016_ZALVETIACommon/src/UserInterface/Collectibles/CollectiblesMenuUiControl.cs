// Generated with Nodes.tt

using System;
using ZALVETIA.Common.Model.Collectibles.Menu;
using Evtero;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Fsm;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UserInterface.Collectibles {
    /// <summary>
    /// The dropdown menu scene; the ids in InitializeComponents are looked up in it as written.
    /// </summary>
    [SceneResource("Collectibles/DropdownMenu/dropdownMenu.object")]
    public class CollectiblesMenuUiControl : UiControl, ICollectiblesMenuUiControl {
        /// <summary>
        /// Parent of the four buttons; each button is looked up beneath it.
        /// </summary>
        protected ControlNode _dropdownMenu;
        protected ButtonNode _howToPlayBtn;
        protected ButtonNode _recentChestsBtn;
        protected ButtonNode _storyBtn;
        protected ButtonNode _prologueBtn;
        
        /* start_declarations_excluded_from_generation */
        public event Action PrologueButtonClicked;
        /// <summary>
        /// The four events are raised from the button click lambdas in OnInitialize, one event per
        /// button.
        /// </summary>
        public event Action TheStoryButtonClicked;
        public event Action HowToPlayButtonClicked;
        public event Action RecentChestButtonClicked;
        /* end_declarations_excluded_from_generation */
        
        public CollectiblesMenuUiControl (AbstractNode node) : base(node) {
            /* start_constructor_excluded_from_generation */
            /* end_constructor_excluded_from_generation */
        }
        
        /// <summary>
        /// Each lambda reads its event at click time, so subscribers added after OnInitialize are
        /// still called, and a click with no subscriber does nothing.
        /// </summary>
        protected override void OnInitialize () {
            base.OnInitialize();
            /* start_on_initialize_excluded_from_generation_before */
            /* end_on_initialize_excluded_from_generation_before */
            
			_prologueBtn.Clicked += () => {
				PrologueButtonClicked?.Invoke();
			};
			
			_storyBtn.Clicked += () => {
				TheStoryButtonClicked?.Invoke();
			};

			_howToPlayBtn.Clicked += () => {
				HowToPlayButtonClicked?.Invoke();
			};

			_recentChestsBtn.Clicked += () => {
				RecentChestButtonClicked?.Invoke();
			};

            
            /* start_on_initialize_excluded_from_generation_after */
            /* end_on_initialize_excluded_from_generation_after */
        }

        
        #region States

        /// <summary>
        /// Event names shared by the menu container and its buttons; only RecentChestsBtn has a
        /// Disable command.
        /// </summary>
        public static class States {
	        public const string Init = "init";
	        public const string Appear = "appear";
	        public const string Disappear = "disappear";
	        public const string Up = "up";
	        public const string Disable = "disable";
        }

        #endregion States
        
        #region Commands

        /// <summary>
        /// Init, Appear and Disappear go to the menu container, not to the buttons.
        /// </summary>
        public void DropdownMenu_Init() {
            _dropdownMenu.StateMachine.SendEvent(States.Init);
        }

        public void DropdownMenu_Appear() {
            _dropdownMenu.StateMachine.SendEvent(States.Appear);
        }

        public void DropdownMenu_Disappear() {
            _dropdownMenu.StateMachine.SendEvent(States.Disappear);
        }

        /// <summary>
        /// Sends "up" to the button's state machine; the Clicked lambdas in OnInitialize do not
        /// send it.
        /// </summary>
        public void HowToPlayBtn_Up() {
            _howToPlayBtn.StateMachine.SendEvent(States.Up);
        }

        public void RecentChestsBtn_Up() {
            _recentChestsBtn.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// The only disable command in the menu; the other buttons offer only Up.
        /// </summary>
        public void RecentChestsBtn_Disable() {
            _recentChestsBtn.StateMachine.SendEvent(States.Disable);
        }

        public void StoryBtn_Up() {
            _storyBtn.StateMachine.SendEvent(States.Up);
        }

        public void PrologueBtn_Up() {
            _prologueBtn.StateMachine.SendEvent(States.Up);
        }

        #endregion Commands
        
        /// <summary>
        /// Fields are assigned before the base call, the buttons through _dropdownMenu, so every
        /// button must be a descendant of the dropdownMenu node.
        /// </summary>
        protected override void InitializeComponents() {
            var __node = _sceneObject;
	        _dropdownMenu = __node.FindById<ControlNode>("dropdownMenu");
	        // HowToPlayBtn and RecentChestsBtn are capitalised ids, unlike storyBtn and
	        // prologueBtn.
	        _howToPlayBtn = _dropdownMenu.FindById<ButtonNode>("HowToPlayBtn");
	        _recentChestsBtn = _dropdownMenu.FindById<ButtonNode>("RecentChestsBtn");
	        _storyBtn = _dropdownMenu.FindById<ButtonNode>("storyBtn");
	        _prologueBtn = _dropdownMenu.FindById<ButtonNode>("prologueBtn");
			
            base.InitializeComponents();

            /* start_nodes_access_excluded_from_generation */
            /* end_nodes_access_excluded_from_generation */
        }
        
        /* start_local_methods_excluded_from_generation */
        /* end_local_methods_excluded_from_generation */
    }
}
