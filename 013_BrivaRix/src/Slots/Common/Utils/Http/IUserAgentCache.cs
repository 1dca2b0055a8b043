namespace Slots.Common.Utils.Http
{
    /// <summary>
    /// The user agent found in an earlier run; null where none is kept.
    /// </summary>
    public interface IUserAgentCache
    {
        string UserAgent { get; set; }
    }
}
