using Evtero.Scene.V3;
using Slots.Common.Models;
using Slots.Common.Scene;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.UserCenter.Inbox.Tutorial
{
    /// <summary>
    /// A page of the inbox's tutorial; the page's index fills the placeholder in the resource path.
    /// </summary>
    [SceneResource("UserInbox/Tutorial/page{1}.object")]
    public class InboxTutorialPageUiControl : ScrollItemUiControl, IDataView<object>
    {
        public InboxTutorialPageUiControl(ContainerNode node)
            : base(node)
        {
        }

        /// <summary>
        /// The pages show their scene only and take no data.
        /// </summary>
        public void SetData(object model)
        {
        }
    }
}
