/*
 * Eight compass directions in 45-degree steps starting at East; Count equals eight.
 */
namespace Evtero.Scene.V3.Iso
{
    public enum IsoDirection
    {
        East, SouthEast, South, SouthWest, West, NorthWest, North, NorthEast, Count
    }
}
