/*
 * Horizontal direction for styled content; LeftToRight is first and so is the default.
 */
namespace Evtero.Scene.V1.Widgets.Styles
{
    public enum StyleDirection
    {
        LeftToRight,
        RightToLeft,
    }
}
