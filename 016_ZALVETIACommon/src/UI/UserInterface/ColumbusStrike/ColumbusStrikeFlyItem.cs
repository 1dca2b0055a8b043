using Slots.Common.Screen;
using Slots.Common.Scene.Resources;
using Evtero.Scene.V3;
using Evtero.Fsm;


namespace ZALVETIA.Common.UI.UserInterface.ColumbusStrike
{
    /// <summary>
    /// Up to 40 instances may exist at once, so each instance must be driven separately rather than
    /// shared.
    /// </summary>
    [SceneResource("ColumbusStrike/Boards/flyItem.object")]
    [NotUniquePerMoment(40)]
    public class ColumbusStrikeFlyItem : UiControl
    {
        
      protected ControlNode _mode;
      
        
        #region Constructors

        /// <summary>
        /// Constructor needed for autofac resolving
        /// </summary>
        /// <param name="rootNode">Root scene node</param>
        public ColumbusStrikeFlyItem(AbstractNode rootNode) : base(rootNode)
        {
        }

        #endregion
        
        #region Public methods

        /// <summary>
        /// Only one of the three modes is meant to be active at a time; each call sends one event
        /// to the single "mode" node.
        /// </summary>
        public void Mode_Default()
        {    
            _mode.StateMachine.SendEvent(States.Default);
        }
        
        public void Mode_Regular()
        {    
            _mode.StateMachine.SendEvent(States.Regular);
        }
        
        public void Mode_Strike()
        {    
            _mode.StateMachine.SendEvent(States.Strike);
        }
        
        #endregion

        #region AbstractUiControl implementation

        /// <summary>
        /// Initializes scene components
        /// </summary>
        protected override void InitializeComponents()
        {
        	// The "mode" node must exist in the fly item scene; all three mode methods drive only
        	// this node.
        	_mode = _sceneObject.FindById<ControlNode>("mode");
         
            // Initialize one level lower children
            base.InitializeComponents();
        }
        #endregion

        /// <summary>
        /// Class holding constants for all defined states for this ui control.
        /// </summary>
        public static class States
        {
            /// <summary>
            /// These strings are event names in the scene state machine and must match it exactly.
            /// </summary>
            public const string Default = "default";
            public const string Regular = "regular";
            public const string Strike = "strike";
        }
    }
}
