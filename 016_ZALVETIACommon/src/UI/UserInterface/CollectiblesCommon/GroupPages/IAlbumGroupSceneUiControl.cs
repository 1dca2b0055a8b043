using System;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.GroupPages
{
    /// <summary>
    /// An album's group page scene: the area swiped to turn the groups, and who hears the next and
    /// previous group asked for.
    /// </summary>
    public interface IAlbumGroupSceneUiControl
    {
        WidgetNode SwipeArea { get; }

        Action NextGroupClicked { get; set; }

        Action PrevGroupClicked { get; set; }
    }
}
