/*
 * A caret that uses a DefaultCursorView and turns the base offset it receives into the view's
 * height.
 */
using Evtero.Glyph;

namespace Evtero.Scene.V3.Widgets
{
    public class DefaultCursor : AbstractCursor<DefaultCursorView>
    {
        public DefaultCursor(Game game) 
            : base(new DefaultCursorView(game, 0)) { }

        public DefaultCursor(DefaultCursorView view) 
            : base(view) { }

        /// <summary>
        /// The base offset becomes the caret rectangle's height.
        /// </summary>
        public override void SetBaseOffset(int baseLine)
        {
            CursorView.Height = baseLine;
        }
    }  
}
