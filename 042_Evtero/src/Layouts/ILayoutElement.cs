/*
 * Something a layout can query through GetElementInfo, place through SetElementRect and read back
 * as a rectangle, with a settable Ignore flag.
 */
namespace Evtero.Layouts
{
    public interface ILayoutElement
    {
        bool Ignore { get; set; }

        void GetElementInfo(out Elements.ElementInfo info);
        void SetElementRect(ref Vector2D position, ref SizeF size);
	    void GetCalculatedRect(out RectangleF rectangle);
    }
}
