/*
 * Draws one icon's sprite, picked from a shared array by icon id and centred on a stored position;
 * X and Y only carry the cell and play no part in drawing.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Renderers;

using Color = Evtero.Color;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    /// <summary>
    /// A win line's icon that has no video: the icon's sprite drawn centred on its cell, as the reel draws it.
    /// </summary>
    public class SpriteIcon : IDrawableIcon
    {
        private readonly SpriteRenderer[] _icons;
        private readonly Vector2D _position;

        public SpriteIcon(SpriteRenderer[] icons, int iconId, Vector2D position, int x, int y)
        {
            _icons = icons;
            IconId = iconId;
            _position = position;
            X = x;
            Y = y;
        }

        public int IconId { get; }

        public int X { get; }

        public int Y { get; }

        public void Draw(RenderContext renderContext, RenderSupport renderSupport, Matrix2D transform)
        {
            // An id outside the array, or a sprite with no frame sheet, draws nothing instead of
            // throwing.
            var sprite = IconId >= 0 && IconId < _icons.Length ? _icons[IconId] : null;
            if (sprite?.SpriteFrameSheet == null)
            {
                return;
            }
            var dim = sprite.SpriteFrameSheet.FrameArray[sprite.Frame].Dimension;
            // Half the current frame's size, so a 100 by 80 frame gets origin (50, 40) and sits
            // centred on the position.
            var origin = new Vector2D(dim.Width / 2, dim.Height / 2);
            sprite.Draw(_position, origin, transform, Color.White, renderContext.QuadBatch);
        }
    }
}
