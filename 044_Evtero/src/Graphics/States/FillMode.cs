/*
 * Fill mode; WireFrame is 0, so a default value is WireFrame.
 */
namespace Evtero.Graphics.States
{
    public enum FillMode
    {
        WireFrame,

        Solid
    }
}
