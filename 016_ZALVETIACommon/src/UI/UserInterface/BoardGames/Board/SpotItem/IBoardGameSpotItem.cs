/*
 * Declares one board spot: its scene node, an awaited setup from InternalSpotInfo, and a badge
 * setup from special item badge controls.
 */
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.BenefitIcons.SpecialItems;
using Evtero.Scene.V3;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.BoardGames.Board.SpotItem
{
    public interface IBoardGameSpotItem
    {
        #region Public properties

        ContainerNode Node { get; }

        #endregion

        #region Public functionality

        Task InitializeAsync(InternalSpotInfo spotInfo);

        /// <summary>
        /// Returns void, not a Task, so nothing can wait for it to finish.
        /// </summary>
        void InitializeSpecialItemBadgeAsync(List<AlbumSpecialItemBadgeUiControl> itemBadgeUiControls);

        #endregion
    }
}
