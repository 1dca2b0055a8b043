/*
 * User-sent chat bubble view built from its scene resource; it finds the bubble group, background
 * sprite and text node, and hands the group and text to the base item through Blob and OutputText.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.VipBox
{
    [SceneResource("Chat/VIPBox/sceneVIPBoxChatBlobUserItem.object")]
    [NotUniquePerMoment]
    public class VipBoxMessageUserItem : VipBoxMessageBaseItem
    {
        protected LinearLayoutGroupNode _blob;
        protected SpriteLayoutElementNode _blobBg;
        protected MultilineBitmapTextNode _outPutTxt;

        public override LinearLayoutGroupNode Blob => _blob;

        public override MultilineBitmapTextNode OutputText => _outPutTxt;

        public VipBoxMessageUserItem(ContainerNode node) : base(node)
        {
        }

        protected override void InitializeComponents()
        {
            _blob = _sceneObject.FindById<LinearLayoutGroupNode>("Blob");
            // BlobBg and OutPutTxt are searched inside the Blob group, not the whole scene object,
            // so the resource must nest them under it.
            _blobBg = _blob.FindById<SpriteLayoutElementNode>("BlobBg");
            _outPutTxt = _blob.FindById<MultilineBitmapTextNode>("OutPutTxt");
            base.InitializeComponents();
        }
    }
}
