/*
 * Base tutorial page with no data of its own. SetData ignores the model, so a page shows only what
 * its scene contains. The first and last pages extend it to fill in their own texts.
 */
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Models;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Tutorial
{
    [DynamicSceneResource("{LantavexShow}/Tutorial/page{1}Item.object")]
    public class AlbumTutorialPageItem : ScrollItemUiControl, IDataView<object>
    {
        public AlbumTutorialPageItem(ContainerNode node)
            : base(node)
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
    // class AlbumTutorialPageItem
}
// namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Tutorial
