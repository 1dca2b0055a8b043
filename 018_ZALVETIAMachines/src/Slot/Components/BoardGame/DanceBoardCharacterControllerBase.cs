using System.Threading.Tasks;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Models;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Components.BoardGame
{
    /// <summary>
    /// A character (chip) of the dance board on its node: it stands on a point of the map, steps forward along the
    /// map's path and plays its win on the point it stands on. Subclasses animate the walk.
    /// </summary>
    public abstract class DanceBoardCharacterControllerBase : IDanceBoardCharacterController
    {
        private const string MoveForwardEvent = "move_forward";
        private const string MoveBackEvent = "move_back";

        protected readonly AbstractNode CharacterObject;
        protected readonly IDanceBoardMapController Map;
        protected readonly IDanceBoardConfig Config;

        protected DanceBoardCharacterControllerBase(int id, AbstractNode characterObject, IDanceBoardMapController map,
            IDanceBoardConfig config, int currentPosition)
        {
            Id = id;
            CharacterObject = characterObject;
            Map = map;
            Config = config;
            PlaceOn(map[currentPosition]);
        }

        public int Id { get; }

        public virtual IDanceBoardPointController CurrentPosition { get; protected set; }

        protected TransformModel CharacterTransformModel => CharacterObject.TransformModel;

        /// <summary>Puts the character on the point reached after the given steps at once.</summary>
        public void MoveForward(int stepsCount)
        {
            PlaceOn(Map.GetNextFrom(CurrentPosition.Index, stepsCount));
        }

        public abstract Task MoveForwardAsync(int stepsCount);

        /// <summary>Plays the win of the point the character stands on.</summary>
        public virtual Task WinAsync()
        {
            return ActionExtensions.StartActionAsync(CharacterObject, CurrentPosition.GetWinAction());
        }

        /// <summary>The character's walk animation for one step, forward or back along the board.</summary>
        protected virtual AbstractIntervalAction GetMoveAction(bool forward)
        {
            return CharacterObject.PostStateMachineEventAndWait(forward ? MoveForwardEvent : MoveBackEvent);
        }

        private void PlaceOn(IDanceBoardPointController point)
        {
            CharacterTransformModel.Position = point.Pivot.TransformModel.Position;
            CurrentPosition = point;
        }
    }
}
