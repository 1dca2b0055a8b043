/*
 * Board whose spot contents are built at run time. Each supplied spot control is initialized with
 * its info and then attached as a child of the board's spot node with the same id. Disposal strips
 * those children before the base is disposed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BoardGames.Board.SpotItem;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Utils;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Board
{
    public abstract class InfinityChallengeDynamicBoardBase : InfinityChallengeBoardBase
    {
        protected InfinityChallengeDynamicBoardBase(AbstractNode node) : base(node)
        {
        }

        /// <summary>
        /// Spots are handled one at a time in dictionary order, and each InitializeAsync is awaited
        /// before its node is attached. A SpotId outside the range of Spots throws.
        /// </summary>
        public async Task InitializeSpotsAsync(Dictionary<InternalSpotInfo, IBoardGameSpotItem> spots)
        {
            foreach (var spot in spots)
            {
                var spotInfo = spot.Key;
                var spotUiControl = spot.Value;
                await spotUiControl.InitializeAsync(spotInfo);
                // Spots that carry benefit info get their skew reset to zero, so their content is
                // drawn unskewed.
                if (spotInfo.BenefitInfo != null)
                    Spots[spotInfo.SpotId].TransformModel.Skew = Vector2D.Zero;
                Spots[spotInfo.SpotId].AddChild(spotUiControl.Node);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The spot controls' nodes are detached before the board itself goes through base
            // disposal.
            foreach (ControlNode spot in Spots) { spot.RemoveAllChildren(); }
            
            base.Dispose(disposing);
        }
    }
}
