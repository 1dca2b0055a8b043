/*
 * Tutorial first page that adds a one-time album reward text to the shared page item. The factory
 * calls SetAlbumReward right after creating the page. InitializeComponents must already have found
 * the text node, since SetAlbumReward writes straight to it.
 */
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Evtero.Utils;

namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Tutorial
{
    [DynamicSceneResource("{LantavexShow}/Tutorial/page0Item.object")]
    public class AlbumTutorialFirstPageItem : AlbumTutorialPageItem
    {
        protected BitmapTextNode _oneTimeRewardTxt;

        public AlbumTutorialFirstPageItem(ContainerNode node)
            : base(node)
        {
        }

        public void SetAlbumReward(long albumReward)
        {
            _oneTimeRewardTxt.TextRenderer.Text = albumReward.ToCommaSeparatedString();
        }

        protected override void InitializeComponents()
        {
            _oneTimeRewardTxt = _sceneObject.FindById<BitmapTextNode>("oneTimeRewardTxt");

            base.InitializeComponents();
        }
    }
    // class AlbumTutorialFirstPageItem
}
// namespace ZALVETIA.Common.UI.UserInterface.CollectiblesCommon.Tutorial
