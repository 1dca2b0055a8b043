/*
 * Holds a position and a float size for one layout element.
 */
namespace Evtero.Layouts.Elements 
{
    public struct Element
    {
        public Vector2D Position;
        public SizeF Size;
    }
}
