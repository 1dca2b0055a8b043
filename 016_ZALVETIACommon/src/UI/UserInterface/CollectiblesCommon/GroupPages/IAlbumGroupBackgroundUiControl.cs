using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.GroupPages
{
    /// <summary>
    /// An album group's background: its scene, the holder of the group's picture and its intro.
    /// </summary>
    public interface IAlbumGroupBackgroundUiControl
    {
        AbstractNode Scene { get; }

        ContainerNode BackgroundHolder { get; }

        void ShowIntroAnimation();
    }
}
