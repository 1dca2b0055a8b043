/*
 * Lobby entry button for this feature, bound to a scene object whose button, badge and tooltip
 * nodes are looked up once in InitializeComponents. The IFeatureLobbyButton members translate
 * lobby states into badge events: loading and ready toggle the loading badge, maintenance and
 * locked switch their badges on, and complete changes nothing. Every visual change is a string
 * event from States sent to one node's state machine. The methods therefore work only after
 * InitializeComponents has filled the fields.
 */
using ZALVETIA.Common.UI.UserInterface.Lobby.Items;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Fsm;


namespace ZALVETIA.Common.UI.UserInterface.ColumbusStrike
{
    [Slots.Common.Scene.Resources.SceneResource("FeaturesIcons/ColumbusStrikeIcon/sceneColumbusStrikeBtn.object")]
    public class ColumbusStrikeLobbyButtonUiControl : Slots.Common.Screen.UiControl, IFeatureLobbyButton
    {

        /// <summary>
        /// These fields are filled by InitializeComponents; until then they are null, and any state
        /// method below would throw a NullReferenceException.
        /// </summary>
        protected ButtonNode _btn;
        protected ControlNode _maintenanceBadge;
        protected ControlNode _lockBadge;
        protected ControlNode _lockIndicationTooltip;
        protected ControlNode _loadingBadge;
        protected BitmapTextNode _level;

        #region Constructors

        /// <summary>
        /// Constructor needed for autofac resolving
        /// </summary>
        /// <param name="rootNode">Root scene node</param>
        public ColumbusStrikeLobbyButtonUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        #endregion
        
        
        #region IFeatureLobbyButton

        /// <summary>
        /// Gets UiControl's container node.
        /// </summary>
        public ContainerNode Node => this;

        /// <summary>
        /// Gets main button of current UiControl.
        /// </summary>
        public ButtonNode Button => _btn;

        /// <summary>
        /// Sets lobby button state to loading state.
        /// </summary>
        public void SetLoadingState()
        {
            // Loading is shown only through the loading badge; SetReadyState reverses it by
            // sending the opposite event to the same node.
            LoadingBadge_On();
        }

        /// <summary>
        /// Sets lobby button state to ready state.
        /// </summary>
        public void SetReadyState()
        {
            LoadingBadge_Off();
        }

        /// <summary>
        /// Complete state has no visual change for this button.
        /// </summary>
        public void SetCompleteState()
        {
        }
        

        /// <summary>
        /// Sets lobby button state to maintenance state.
        /// </summary>
        public void SetMaintenanceState()
        {
            // This only turns the badge on, and no member in this interface region turns it off
            // again; MaintenanceBadge_Off is the public method that does.
            MaintenanceBadge_On();
        }

        /// <summary>
        /// Sets lobby button state to locked state.
        /// </summary>
        public void SetLockedState()
        {
            // As with maintenance, this only switches the lock badge on; LockBadge_Off is the
            // counterpart, and the lock tooltip is driven separately through the
            // LockIndicationTooltip methods.
            LockBadge_On();
        }
        
        #endregion IFeatureLobbyButton
        

        #region Public methods

        public void Btn_NoSoundHover()
        {    
            _btn.StateMachine.SendEvent(States.NoSoundHover);
        }
        
        public void Btn_YesSoundHover()
        {    
            _btn.StateMachine.SendEvent(States.YesSoundHover);
        }
        
        public void Btn_Up()
        {    
            _btn.StateMachine.SendEvent(States.Up);
        }
        
        public void Btn_Dis()
        {    
            _btn.StateMachine.SendEvent(States.Dis);
        }
        
        public void Btn_Completed()
        {    
            _btn.StateMachine.SendEvent(States.Completed);
        }
        
        /// <summary>
        /// Off and On are shared by all three badges, so each badge's state machine receives the
        /// same pair of event names.
        /// </summary>
        public void MaintenanceBadge_Off()
        {    
            _maintenanceBadge.StateMachine.SendEvent(States.Off);
        }
        
        public void MaintenanceBadge_On()
        {    
            _maintenanceBadge.StateMachine.SendEvent(States.On);
        }
        
        public void LockBadge_Off()
        {    
            _lockBadge.StateMachine.SendEvent(States.Off);
        }
        
        public void LockBadge_On()
        {    
            _lockBadge.StateMachine.SendEvent(States.On);
        }
        
        public void LockIndicationTooltip_Init()
        {    
            _lockIndicationTooltip.StateMachine.SendEvent(States.Init);
        }
        
        public void LockIndicationTooltip_Show()
        {    
            _lockIndicationTooltip.StateMachine.SendEvent(States.Show);
        }
        
        public void LockIndicationTooltip_Hide()
        {    
            _lockIndicationTooltip.StateMachine.SendEvent(States.Hide);
        }
        
        public void LoadingBadge_Off()
        {    
            _loadingBadge.StateMachine.SendEvent(States.Off);
        }
        
        public void LoadingBadge_On()
        {    
            _loadingBadge.StateMachine.SendEvent(States.On);
        }
        
        
        #endregion

        #region AbstractUiControl implementation

        /// <summary>
        /// Initializes scene components
        /// </summary>
        protected override void InitializeComponents()
        {
        	// Every lookup except the level text searches the whole scene object rather than a
        	// parent node.
        	_btn = _sceneObject.FindById<ButtonNode>("btn");
        	_maintenanceBadge = _sceneObject.FindById<ControlNode>("maintenanceBadge");
        	_lockBadge = _sceneObject.FindById<ControlNode>("lockBadge");
        	_lockIndicationTooltip = _sceneObject.FindById<ControlNode>("lockIndicationTooltip");
        	_loadingBadge = _sceneObject.FindById<ControlNode>("loadingBadge");
        	// The level text is searched inside the tooltip node, so the tooltip lookup on the
        	// previous line must succeed first.
        	_level = _lockIndicationTooltip.FindById<BitmapTextNode>("level");
         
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
            /// These are the event names sent by the methods above. A single constant such as Off
            /// serves several nodes, because each node's state machine receives it separately.
            /// </summary>
            public const string NoSoundHover = "noSoundHover";
            public const string YesSoundHover = "yesSoundHover";
            public const string Up = "up";
            public const string Dis = "dis";
            public const string Completed = "completed";
            public const string Off = "off";
            public const string On = "on";
            public const string Init = "init";
            public const string Show = "show";
            public const string Hide = "hide";
        }
    }
}
