namespace SmartContent.Common.Layouts
{
    /// <summary>
    /// A layout that an ISmartContentLayoutProvider builds for its Type.
    /// </summary>
    public interface ISmartContentLayout
    {
    }
}
