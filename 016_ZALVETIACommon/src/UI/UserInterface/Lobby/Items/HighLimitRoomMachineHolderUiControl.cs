/*
 * Wraps a scene object from a resource as a lobby control, finds a sticky background container and
 * a machine holder nested in it, exposes the container as Container, and lets callers rename the
 * holder by machine index.
 */
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Lobby.Items
{
    using Evtero.Components;
    using Evtero.Scene.V3;
    using ZALVETIA.Common.UserInterface.Lobby.Items;

    [SceneResource("Lobby/sceneHighLimitRoom.object")]
    [NotUniquePerMoment(7)]
    public class HighLimitRoomMachineHolderUiControl : LobbyUiControl
    {
        protected ControlNode _stickyBgContainer;
        protected ControlNode _machineHolder;

        public override AbstractNode Container => _stickyBgContainer;

        public HighLimitRoomMachineHolderUiControl(AbstractNode rootNode)
            : base(rootNode) {}

        public void PostInitialize(int machineIndex)
        {
            // For example, machineIndex 3 sets the Id to "Game3".
            _machineHolder.Id = $"Game{machineIndex}";
        }

        protected override void InitializeComponents()
        {
            _stickyBgContainer = _sceneObject.FindById<ControlNode>("StickyBgContainer");
            // The holder is searched only inside the container.
            _machineHolder = _stickyBgContainer.FindById<ControlNode>("MachineHolder");

            base.InitializeComponents();
        }
    }
}
