/*
 * A move action that first snaps the source to the from object's position and then moves it toward
 * a target. The target is either a V2 SceneObject or a V3 node, wrapped so the base MoveToObject
 * can read its world position.
 */
namespace Evtero.Ext
{
    using Evtero.Scene.V2;
    using Evtero.Scene.V2ToV3Migration;
    using Evtero.Scene.V3;

    public class MoveFromToObjectAction : MoveToObject
    {
        private readonly SceneObject _from;
        private readonly SceneObject _source;

        public MoveFromToObjectAction(SceneObject source, SceneObject from, SceneObject to) : base(source, new SceneObjectWrapper(to))
        {
            this._source = source;
            this._from = from;
        }

        public MoveFromToObjectAction(SceneObject source, SceneObject from, AbstractNode to) : base(source, new NodeWrapper(to))
        {
            this._source = source;
            this._from = from;
        }

        public override void Begin()
        {
            // Copies the local Position value as is, so from's value is applied in source's parent
            // space.
            this._source.TransformModel.Position = this._from.TransformModel.Position;
            // Must come before base.Begin, which records the current position as StartValue. In
            // this order the move starts from from's position.
            base.Begin();
        }
    }
}
