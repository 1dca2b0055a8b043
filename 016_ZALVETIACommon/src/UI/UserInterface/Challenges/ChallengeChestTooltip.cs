using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.Collectibles;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.Challenges
{
    /// <summary>
    /// The tooltip of a challenge's reward chest: the chest's name and how many cards it holds,
    /// shown in the holder that the chest's button gives.
    /// </summary>
    [SceneResource("Challenges/ChallengesCenter/chestTooltip.object")]
    public class ChallengeChestTooltip : UiControl
    {
        private BitmapTextNode _chestName;
        private BitmapTextNode _cardsCount;

        public ChallengeChestTooltip(AbstractNode root)
            : base(root)
        {
        }

        /// <summary>
        /// Shows the chest's name and card count ("5 cards") in the holder, at the anchor's
        /// position.
        /// </summary>
        public void Show(ContainerNode anchor, ContainerNode holder, ChestInfo chestInfo)
        {
            _chestName.TextRenderer.Text = chestInfo.Name;
            _cardsCount.TextRenderer.Text = chestInfo.Count + " cards";
            holder.SetSingleChild(this, pos: anchor == holder ? default : anchor.TransformModel.Position);
            Hidden = false;
        }

        protected override void InitializeComponents()
        {
            _chestName = _sceneObject.FindById<BitmapTextNode>("ChestName");
            _cardsCount = _sceneObject.FindById<BitmapTextNode>("CardsCount");
        }
    }
}
