namespace Evtero.Scene.V3
{
    public class ParentAlignmentNode : AbstractAlignmentNode
    {
        Vector2D _vector;

        /// <summary>
        /// Capacity defaults to zero; both arguments pass unchanged to the base constructor.
        /// </summary>
        public ParentAlignmentNode(Game game, int capacity = 0) : base(game, capacity) { }


    }
}
