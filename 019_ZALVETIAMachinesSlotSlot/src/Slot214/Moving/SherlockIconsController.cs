using System.Collections.Generic;
using System.Threading.Tasks;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared.Slot.SlotCommon;
using ZALVETIA.Machines.Slot.Slot.Slot182.Bugs;

namespace ZALVETIA.Machines.Slot.Slot.Slot214.Moving
{
    /// <summary>
    /// A walking character's icons over machine 214's cells (V3 nodes found by its name convention: the holder, one icon
    /// a cell by the icon pattern, the sound): each cell's icon is put in the convention's states (active, inactive,
    /// show) and plays its move, leave and change animations by their ids, as 182's flying bugs do on the older scenes.
    /// </summary>
    internal class SherlockIconsController : IMovableIconsController
    {
        private readonly AbstractNode _scene;
        private readonly IMovableIconsNameConvention _nameConvention;
        private readonly HashSet<int> _moving = new HashSet<int>();

        private List<AbstractNode> _icons = new List<AbstractNode>();
        private AbstractNode _sound;

        public SherlockIconsController(AbstractNode scene, IMovableIconsNameConvention nameConvention)
        {
            _scene = scene;
            _nameConvention = nameConvention;
        }

        public void Initialize()
        {
            var holder = _scene.FindById<AbstractNode>(_nameConvention.IconsHolderId);
            _icons = holder.FindAllByPattern(_nameConvention.IconPattern);
            _sound = holder.FindById<AbstractNode>(_nameConvention.IconSoundId);
        }

        public void ShowIconsOnPosition(IList<int> positions)
        {
            foreach (var position in positions)
                _icons[position].PostStateMachineEvent(_nameConvention.ActiveIconStateId);
        }

        public void HideIconOnPosition(int position)
        {
            _moving.Remove(position);
            _icons[position].PostStateMachineEvent(_nameConvention.InactiveIconStateId);
        }

        public void ShowMoveAnimation(int position)
        {
            _moving.Add(position);
            _icons[position].PostStateMachineEvent(_nameConvention.IconMoveAnimationId);
        }

        public void ShowChangeAnimation(ReplaceableIcon icon)
        {
            _icons[icon.Position].PostStateMachineEvent(_nameConvention.ChangeAnimationId);
        }

        public void ShowLeaveAnimation(IList<int> positions)
        {
            foreach (var position in positions)
            {
                _moving.Remove(position);
                _icons[position].PostStateMachineEvent(_nameConvention.LeaveAnimationId);
            }
        }

        public void ShowAdditionalAnimation(IList<int> positions)
        {
            foreach (var position in positions)
                _icons[position].PostStateMachineEvent(_nameConvention.ShowIconStateId);
        }

        /// <summary>The icons still walking stand on their cells (their active state).</summary>
        public void StopMoveAnimations()
        {
            foreach (var position in _moving)
                _icons[position].PostStateMachineEvent(_nameConvention.ActiveIconStateId);
            _moving.Clear();
        }

        public Task PlayChangeSoundAsync()
        {
            return _sound.PostStateMachineEventAsync("play");
        }
    }
}
