/*
 * Wraps a holiday machine node and, after the scene has loaded, gives it an id built from an
 * index.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.Lobby.Items.Xmas
{
    [NotUniquePerMoment(12)]
    [SceneResource("Lobby/sceneXmasMachine.object")]
    public class LobbyXmasMachineUiControl : LobbyUiControl
    {
        private int _machineIndex1;
        protected ControlNode _machine;

        public override AbstractNode Container
        {
            get { return _machine; }
        }

        public LobbyXmasMachineUiControl(AbstractNode root) : base(root)
        {
        }

        /// <summary>
        /// Must run after InitializeComponents has found _machine; with the default -1 the id
        /// becomes Machine-1, and index 3 gives Machine3.
        /// </summary>
        public void PostInitialize(int machineIndex1 = -1)
        {
            _machineIndex1 = machineIndex1;
            _machine.Id = $"Machine{_machineIndex1}";
        }

        protected override void InitializeComponents()
        {
            _machine = _sceneObject.FindById<ControlNode>("Machine");
            base.InitializeComponents();
        }
    }
}
