/*
 * Chat bubble view for a user message that failed to deliver, loaded from its own scene resource;
 * like the delivered variant it gives its bubble group and text to the base item through Blob and
 * OutputText, and also holds an error sign sprite found in the same group.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.VipBox
{
    [NotUniquePerMoment]
    [SceneResource("Chat/VIPBox/sceneVIPBoxChatBlobUserItemNotDelivered.object")]
    public class VipBoxMessageUserNotDeliveredItem : VipBoxMessageBaseItem
    {
        protected LinearLayoutGroupNode _blobUserND;
        protected SpriteLayoutElementNode _errorSign;
        protected SpriteLayoutElementNode _blobBg;
        protected MultilineBitmapTextNode _outPutTxt;

        public override LinearLayoutGroupNode Blob => _blobUserND;

        public override MultilineBitmapTextNode OutputText => _outPutTxt;

        public VipBoxMessageUserNotDeliveredItem(ContainerNode node) : base(node)
        {
        }

        protected override void InitializeComponents()
        {
            // Every child below is searched within BlobUserND, so the resource must nest them
            // under that group.
            _blobUserND = _sceneObject.FindById<LinearLayoutGroupNode>("BlobUserND");
            _errorSign = _blobUserND.FindById<SpriteLayoutElementNode>("ErrorSign");
            _blobBg = _blobUserND.FindById<SpriteLayoutElementNode>("BlobBg");
            _outPutTxt = _blobUserND.FindById<MultilineBitmapTextNode>("OutPutTxt");
            base.InitializeComponents();
        }
    }
}
