/*
 * Blend equations; SubtractSrc is an alias equal to ReverseSubtract, value 2.
 */
namespace Evtero.Graphics.States
{
    public enum BlendFunction
    {
        Add,
        
        Subtract,

        ReverseSubtract,

        Min,

        Max,

        SubtractSrc = ReverseSubtract
    }
}
