namespace ZALVETIA.Machines.Minigame.Common
{
    /// <summary>
    /// Description of IRotateable.
    /// </summary>
    public interface IRotateable
    {
        /// <summary>
        /// Rotation angle, readable and settable by the implementer.
        /// </summary>
        float Angle { get; set; }
    }
}
