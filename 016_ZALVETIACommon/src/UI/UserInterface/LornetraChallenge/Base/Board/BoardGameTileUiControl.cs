/*
 * Board tile with no child nodes of its own to look up. The factory creates it with a tile name
 * taken from the spin option's name, or with "Unknown" when that load throws.
 */
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Base.Board
{
    [DynamicSceneResource("{LornetraBoardGame}/BoardCommon/tile_{Coin}.object")]
    [NotUniquePerMoment(28)]
    public class BoardGameTileUiControl : UiControl
    {
        public ContainerNode Node => this;

        #region Ctor

        public BoardGameTileUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        #endregion


        #region UiControl Implementation

        protected override void InitializeComponents()
        {
            base.InitializeComponents();
        }

        #endregion
    }

}
