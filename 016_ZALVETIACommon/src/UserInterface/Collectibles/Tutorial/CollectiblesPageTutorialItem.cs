/*
 * Generic page for the collectibles tutorial scroll table. The page factory creates it for every
 * index except zero and passes the page index as a string, and the resource path carries a
 * placeholder for that value. The page binds no data: its content comes only from its scene
 * object.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;
using Slots.Common.Models;

namespace ZALVETIA.Common.UserInterface.Collectibles.Tutorial
{
    [DynamicSceneResource ("Collectibles/Tutorial/page{1}.object", SceneAspect.Portrait)]
    public class CollectiblesPageTutorialItem : ScrollItemUiControl, IDataView<object>
    {
        public CollectiblesPageTutorialItem (ContainerNode node) : base (node)
        {
            
        }

        #region IDataView implementation

        /// <summary>
        /// Any model passed in is ignored, so the page's look depends only on the scene file it was
        /// loaded from.
        /// </summary>
        public void SetData (object model)
        {
            
        }

        #endregion

        protected override void InitializeComponents ()
        {
            base.InitializeComponents ();
        }
    }
}
