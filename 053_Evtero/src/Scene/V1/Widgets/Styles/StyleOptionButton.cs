/*
 * Extends the base snapshot with a button's sprite sheet, glyph map and text, and adds On to State
 * while the button is down, giving the four states ButtonStyle draws.
 */
using Evtero.Glyph;
using Evtero.Sprite;
using System;

namespace Evtero.Scene.V1.Widgets.Styles
{
    public class StyleOptionButton : StyleOption
    {
        public SpriteFrameSheet SpriteFrameSheet;
        public AbstractGlyphMap GlyphMap;
        public String Text;

        public void InitFrom(AbstractButton button)
        {
            base.InitFrom(button);
            SpriteFrameSheet = button.SpriteFrameSheet;
            GlyphMap = button.GlyphMap;
            Text = button.Text;
            State |= button.Down ? StyleState.On : StyleState.None;
        }
    }
}
