/*
 * Aspect-ratio fitting choices of none, letterbox or pan-and-scan; None is zero.
 */
namespace Evtero.Graphics
{
    public enum AspectMode
    {
        None = 0,
        LetterBox = 1,
        PanScan = 2,
    }
}
