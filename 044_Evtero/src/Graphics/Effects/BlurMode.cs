/*
 * Chooses the blur direction: Vertical is 0 and Horizontal is 1.
 */
namespace Evtero.Graphics.Effects
{
    public enum BlurMode
    {
        Vertical,

        Horizontal
    }
}
