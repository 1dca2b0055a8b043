namespace Evtero
{
    /// <summary>
    /// The one value of a type that carries no information, for generic returns and task results
    /// that have nothing to give.
    /// </summary>
    public struct Unit
    {
        public static readonly Unit Nothing = default(Unit);
    }
}
