/*
 * Board tile for the progress reducer spin option, whose look is switched by sending events to the
 * state machine of its tile node. InitializeAsync sets the normal state, and UpdatePromoState
 * switches between the x2 state and the normal state, so both need InitializeComponents to have
 * found the tile first. The States constants hold the same event names that the animator methods
 * send.
 */
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board.SpotItem;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.LornetraChallenge.Base.Board
{
    [DynamicSceneResource("{LornetraBoardGame}/BoardCommon/tile_ProgressReducer.object")]
    [NotUniquePerMoment(10)]
    public class ProgressReducerTileUiControl : UiControl, IProgressReducerSpotItem
    {
        #region Fields

        protected ControlNode _tile;

        #endregion


        public ContainerNode Node => this;

        #region Ctor

        public ProgressReducerTileUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        #endregion


        #region IBoardGameSpotItem Implementation

        /// <summary>
        /// Completes at once; the spot info is not read, and the tile starts in the normal state
        /// whatever the promo state is.
        /// </summary>
        public Task InitializeAsync(InternalSpotInfo spotInfo)
        {
            Tile_HolyWater();
            return Task.CompletedTask;
        }
        
        /// <summary>
        /// Does nothing with the list, so no badges are attached to this tile.
        /// </summary>
        public void InitializeSpecialItemBadgeAsync(List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls)
        {}

        public void UpdatePromoState(bool promoActive)
        {
            if (promoActive)
            {
                Tile_HolyWaterX2();
                return;
            }

            Tile_HolyWater();
        }

        #endregion


        #region Animators

        public void Tile_HolyWater()
        {
            _tile.StateMachine.SendEvent("holyWater");
        }

        public void Tile_HolyWaterX2()
        {
            _tile.StateMachine.SendEvent("holyWater_x2");
        }

        #endregion

        #region UiControl Implementation

        protected override void InitializeComponents()
        {
            // The scene must contain a node with ID "tile"; both animator methods send to it
            // without a null check.
            _tile = _sceneObject.FindById<ControlNode>("tile");

            base.InitializeComponents();
        }

        #endregion


        #region States

        public static class States
        {
            public const string HolyWater = "holyWater";
            public const string HolyWaterX2 = "holyWater_x2";
        }

        #endregion
    }
}
