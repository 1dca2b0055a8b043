/*
 * Generic page for the collectibles extension tutorial table. The extension factory creates it for
 * every index except zero, passing the index as a string, and the scene path carries a placeholder
 * for that value. It holds no data: whatever it shows comes from its scene object.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;
using Slots.Common.Models;

namespace ZALVETIA.Common.UserInterface.Collectibles.TutorialExtension
{
    [DynamicSceneResource ("Collectibles/TutorialExtension/page{1}.object", SceneAspect.Portrait)]
    public class CollectiblesPageExtensionTutorialItem : ScrollItemUiControl, IDataView<object>
    {
        public CollectiblesPageExtensionTutorialItem (ContainerNode node) : base (node)
        {
            
        }

        #region IDataView implementation

        /// <summary>
        /// The model argument is ignored; page content is fixed by the loaded scene file.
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
