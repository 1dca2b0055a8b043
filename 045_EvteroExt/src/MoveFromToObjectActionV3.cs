/*
 * V3 counterpart of MoveFromToObjectAction: Begin copies from's local position onto source, and
 * base Begin then takes that as the start of the move toward to.
 */
namespace Evtero.Ext
{
    using Evtero.Scene.V3;

    public class MoveFromToObjectActionV3 : MoveToObjectV3
    {
        private readonly AbstractNode _from;
        private readonly AbstractNode _source;

        public MoveFromToObjectActionV3(AbstractNode source, AbstractNode from, AbstractNode to) : base(source, to)
        {
            this._source = source;
            this._from = from;
        }

        public override void Begin()
        {
            this._source.TransformModel.Position = this._from.TransformModel.Position;
            base.Begin();
        }
    }
}
