/*
 * A single read-write flag that controls whether the control shows its titles.
 */
namespace ZALVETIA.Common.UI.UserInterface.Panels.Mca
{
    public interface IFaceliftMcaUiControl
    {
        bool ShowTitles { get; set; }
    }
}
