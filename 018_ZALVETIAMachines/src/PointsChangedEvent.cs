/*
 * Handler signature for a change in a whole-number points count.
 */
namespace ZALVETIA.Machines
{
    public delegate void PointsChangedEvent(int count);
}
