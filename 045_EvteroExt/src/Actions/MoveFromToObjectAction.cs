/*
 * Moves one object to another object's position, first snapping it to a third object's position
 * when the action begins. The remaining motion is left to MoveToObject.
 */
using Evtero.Actions;
using Evtero.Scene;
using Evtero.Scene.V2;

namespace Evtero.Ext.Actions
{
    public class MoveFromToObjectAction : MoveToObject
    {
        private readonly SceneObject _from;
        private readonly SceneObject _source;

        public MoveFromToObjectAction(SceneObject source, SceneObject from, SceneObject to) : base(source, to)
        {
            _from = from;
            _source = source;
        }

        public override void Begin()
        {
            // The snap is made before base.Begin runs, so the base action begins with the object
            // already at from.
            _source.Model.Position = _from.Model.Position;
            base.Begin();
        }
    }
}
