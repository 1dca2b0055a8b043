namespace ZALVETIA.Common.UI.UserInterface.XmapMap
{
    /// <summary>
    /// A ball on the Xmas map's tree, which the tree hands out by its position (no member of it is
    /// called yet).
    /// </summary>
    public class XmasBall
    {
    }
}
