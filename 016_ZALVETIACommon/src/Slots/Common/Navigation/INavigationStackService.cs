namespace Slots.Common.Navigation
{
    /// <summary>
    /// The navigation stack as diagnostics read it: its top view's name, and all its views as text
    /// (ToString).
    /// </summary>
    public interface INavigationStackService
    {
        string TopViewName { get; }
    }
}
