/*
 * Declares the internal Slot213 overlay icon controller. It builds a rocks overlay model
 * asynchronously from position states, reels config and a holder component. It then looks up icon
 * vectors by position, sets model state and reads models. It also deletes or hides icons.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot199.Models;
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;
using Evtero;
using Evtero.Components;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Controllers
{
    internal interface IOverlayIconsController
    {
        /// <summary>
        /// The CancellationToken lets the caller abandon the asynchronous model build.
        /// </summary>
        Task<RocksOverlayAnimationIcons> GetRocksOverlayAnimationModel(IDictionary<int, PositionState> positionsStates, IReelsConfig reelsConfig, GameComponent holder, CancellationToken token);

        IList<Vector2D> GetIconsVectorByPositions(IList<int> positions);
        void DeleteModelsByPositions(GameComponent holder, IList<int> positions);
        void DeleteAllItems(GameComponent iconsHolder);
        int PositionsCount { get; }
        void SetOverlayIconsModelState(int rockState);
        IList<OverlayIconModelWithState> GetOverlayIconsModels();

        /// <summary>
        /// Takes a dictionary of position states, whereas DeleteModelsByPositions takes an explicit
        /// list of positions.
        /// </summary>
        void DeleteRemovedIcons(GameComponent holder, IDictionary<int, PositionState> states);

        /// <summary>
        /// Passing false for hidden shows the listed icons instead of hiding them.
        /// </summary>
        void HideIcons(IList<int> icons, bool hidden = true);
    }
}
