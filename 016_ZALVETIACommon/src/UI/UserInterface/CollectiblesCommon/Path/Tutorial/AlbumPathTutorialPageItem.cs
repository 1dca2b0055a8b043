/*
 * A generic tutorial page item whose scene path carries a {0} placeholder, so one class serves
 * several page scenes. It adds no nodes of its own beyond the base scroll item.
 */
using Evtero.Scene.V3;
using Slots.Common.Models;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Path.Tutorial
{
    [DynamicSceneResource("{LantavexShow}/PathTutorial/page{0}.object", SceneAspect.Portrait)]
    [NotUniquePerMoment(4)]
    public class AlbumPathTutorialPageItem
        : ScrollItemUiControl, IDataView<object>
    {
        public AlbumPathTutorialPageItem(ContainerNode root)
            : base(root)
        {
        }

        public void SetData(object model)
        {
        }

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
        }
    }
}
