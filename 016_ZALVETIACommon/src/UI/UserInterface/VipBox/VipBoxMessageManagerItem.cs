/*
 * Concrete chat row bound to the manager blob scene, which fills the base row's Blob and
 * OutputText from nodes found during InitializeComponents. The base SetData then works on these
 * nodes, so the lookups must succeed before any data is set.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.VipBox
{
    [SceneResource(rootResourceName: "Chat/VIPBox/sceneVIPBoxChatBlobManagerItem.object", aspect: SceneAspect.Full)]
    [NotUniquePerMoment(100)]
    public class VipBoxMessageManagerItem : VipBoxMessageBaseItem
    {
        #region Fields

        protected LinearLayoutGroupNode _blob;
        protected SpriteLayoutElementNode _blobBg;
        protected MultilineBitmapTextNode _outPutTxt;

        #endregion
        
        #region Properties

        public override LinearLayoutGroupNode Blob => _blob;
        public override MultilineBitmapTextNode OutputText => _outPutTxt;

        #endregion

        #region Ctor

        public VipBoxMessageManagerItem(ContainerNode node) : base(node)
        {
        }

        #endregion

        #region UI Control Implementation

        protected override void InitializeComponents()
        {
            _blob = _sceneObject.FindById<LinearLayoutGroupNode>("Blob");
            // Background and text are searched inside the blob, not the whole scene, so both must
            // sit under it.
            _blobBg = _blob.FindById<SpriteLayoutElementNode>("BlobBg");
            _outPutTxt = _blob.FindById<MultilineBitmapTextNode>("OutPutTxt");

            base.InitializeComponents();
        }

        #endregion
    }
    /// <summary>
    /// Adds nothing to the base model.
    /// </summary>
    public class VipBoxMessageManagerItemModel : VipBoxMessageBaseItemModel
    {
    }
}
