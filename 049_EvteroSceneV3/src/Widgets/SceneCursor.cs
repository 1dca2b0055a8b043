/*
 * A caret that shows any scene node and ignores base offsets, so the node keeps its own size.
 */
using Evtero.Components;
using Evtero.Glyph;

namespace Evtero.Scene.V3.Widgets
{
    public class SceneCursor : AbstractCursor<AbstractNode>
    {
        public SceneCursor(AbstractNode view) 
            : base(view) { }

        public override void SetBaseOffset(int baseLine) { }
    }
}
