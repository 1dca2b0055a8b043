/*
 * Base scroll item for the tutorial pages, loaded from a scene path with a {1} placeholder and
 * marked with a PageCapacity of 6. SetData ignores its model, so a page shows only what its scene
 * holds.
 */
using Evtero.MVC;
using Evtero.Scene.V3;
using Slots.Common.Models;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.Model.DragonRun.Tutorial 
{
    [DynamicSceneResource(ResourcePath, SceneAspect.Release)]
    [NotUniquePerMoment(PageCapacity)]
    public class DragonRunTutorialPage : ScrollItemUiControl, IDataView<object>
    {
        private const string ResourcePath = "DragonRun/Tutorial/page{1}Item.object";
        private const int PageCapacity = 6;

        public DragonRunTutorialPage(ContainerNode root) : base(root)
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
