/*
 * Popup layout for the jackpot wheel scene. It locates the wheel container and the wheel node when
 * components are initialized. Show and hide work by posting state-machine events to the container,
 * and the back button cannot close the popup.
 */
using System.Threading; 
using System.Threading.Tasks; 
using ZALVETIA.Common.UI.UserInterface.Popups; 
using Evtero; 
using Evtero.Ext; 
using Evtero.Scene.V3; 
using Slots.Common.Helpers; 
using Slots.Common.Scene.Resources.Slot; 
 
namespace ZALVETIA.Machines.Slot.Slot.Slot451.Wheel 
{ 
    [SlotResource("slot/popups/wheel/scene.object")] 
    public class Slot451WheelPopup : PopupV3Layout<Unit> 
    { 
        private ControlNode _wheelContainer; 
        private ContainerNode _wheelObject; 
        public ContainerNode WheelObject => _wheelObject; 
        public Slot451WheelPopup(ContainerNode node) : base(node) 
        { 
        } 
 
        /// <summary>
        /// Show and hide use the found container, so this must run before them.
        /// </summary>
        protected override void InitializeComponents() 
        { 
            base.InitializeComponents(); 
            _wheelContainer = _sceneObject.FindById<ControlNode>("wheel_container"); 
            _wheelObject = _sceneObject.FindById<ContainerNode>("wheel"); 
        } 
 
        /// <summary>
        /// The token is passed both to the event post and to WithCancellation, so the returned task
        /// can end on cancellation even if the post does not observe the token.
        /// </summary>
        public Task ShowAsync(CancellationToken token) => 
            _wheelContainer.PostStateMachineEventAsync("show", token).WithCancellation(token); 
 
        public Task HideAsync(CancellationToken token) => 
            _wheelContainer.PostStateMachineEventAsync("hide", token).WithCancellation(token); 
 
        /// <summary>
        /// Posts the hide event without waiting for it to finish.
        /// </summary>
        public void Hide() => 
            _wheelContainer.PostStateMachineEvent("hide"); 
 
        //Avoid popup hiding by back button 
        public override bool OnNavigateBack() => false; 
    } 
} 
