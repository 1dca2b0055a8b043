namespace Facebook.Common
{
    /// <summary>
    /// The result of a call that returns nothing.
    /// </summary>
    public struct Unit
    {
        public static readonly Unit Nothing = new Unit();
    }
}
