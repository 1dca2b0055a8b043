/*
 * Sets a color offset from a ColorF passed by ref.
 */
namespace Evtero.Graphics.Effects
{
    public interface IColorOffset
    {
        void SetColor(ref ColorF color);
    }
}
