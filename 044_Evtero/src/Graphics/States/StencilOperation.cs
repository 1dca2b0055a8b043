/*
 * Stencil operations, numbered from 0 for Keep to 5 for Invert.
 */
namespace Evtero.Graphics.States
{
    public enum StencilOperation
    {
        Keep,

        Zero,

        Replace,

        Increment,

        Decrement,

        Invert
    }
}
