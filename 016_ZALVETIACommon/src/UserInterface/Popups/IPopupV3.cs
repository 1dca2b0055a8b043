namespace ZALVETIA.Common.UserInterface.Popups
{
    /// <summary>
    /// A V3 popup: a content view built from its own scene that closes with a result of type T.
    /// </summary>
    public interface IPopupV3<T> : IContentViewWithResult<T>
    {
    }
}
