namespace ZALVETIA.Common.UI.UserInterface.Crafting.Popups
{
    /// <summary>
    /// How the crafting box's popup inside a machine was closed: the result its owner awaits.
    /// </summary>
    public enum CraftingBoxCloseAction
    {
        Close
    }
}
