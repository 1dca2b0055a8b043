/*
 * Keeps one rock model per reel position in a dictionary that every method shares, so a position's
 * icon is built once and later calls compare against it. GetRocksOverlayAnimationModel sorts
 * incoming position states into rocks that land, rocks whose state changed, and rocks to blow and
 * delete. The delete methods then detach icons from the holder and drop their entries. The methods
 * that take position lists skip positions the dictionary lacks, so unknown indexes are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot213;
using ZALVETIA.Machines.Slot.Slot.Slot199.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot199.Models;
using ZALVETIA.Machines.Slot.Slot.Slot213.Models;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot213.Controllers
{
    /// <summary>
    /// The overlay rocks over the reels, one a cell (counted line by line): a rock is made, hidden until it lands, where the
    /// sticky states show one first; its state follows theirs; a rock in the config's delete state blows and goes before
    /// the next spin.
    /// </summary>
    internal class Slot213OverlayIconsController : IOverlayIconsController
    {
        private readonly IconsBuilder _iconsBuilder;
        private readonly ILandingPositionsProvider _landingPositionsProvider;
        private readonly Slot213Config _slotConfig;
        /// <summary>
        /// Keyed by the position counted line by line. An entry lives from a rock's first
        /// appearance until a delete call removes it, and its state is the last drawable index
        /// seen.
        /// </summary>
        private readonly Dictionary<int, OverlayIconModelWithState> _models = new Dictionary<int, OverlayIconModelWithState>();

        public Slot213OverlayIconsController(IconsBuilder iconsBuilder, ILandingPositionsProvider landingPositionsProvider, Slot213Config slotConfig)
        {
            _iconsBuilder = iconsBuilder;
            _landingPositionsProvider = landingPositionsProvider;
            _slotConfig = slotConfig;
        }

        public int PositionsCount => _models.Count;

        public Task<RocksOverlayAnimationIcons> GetRocksOverlayAnimationModel(IDictionary<int, PositionState> positionsStates, IReelsConfig reelsConfig,
            GameComponent holder, CancellationToken token)
        {
            // A cancelled token yields a cancelled task instead of a result, so no rock is built
            // or changed.
            if (token.IsCancellationRequested)
            {
                return Task.FromCanceled<RocksOverlayAnimationIcons>(token);
            }
            var result = new RocksOverlayAnimationIcons { IconsToBlow = new List<OverlayIconModelWithState>() };
            foreach (var (position, state) in positionsStates)
            {
                if (!_models.TryGetValue(position, out var model))
                {
                    var icon = _iconsBuilder.Build(state.DrawableIndex);
                    icon.GetTransformModel().Position = _landingPositionsProvider.GetPosition(position, reelsConfig);
                    // The new icon stays invisible until something sets Visible, such as the
                    // landing animation or HideIcons with hidden false.
                    icon.Visible = false;
                    holder.AddChild(icon);
                    model = _models[position] = new OverlayIconModelWithState(position, icon, state.DrawableIndex);
                    result.LandingRockIcons.Add(model);
                }
                else if (model.State != state.DrawableIndex)
                {
                    // A known position with a new drawable index is updated in place and reported
                    // once. The same index again reports nothing, so states 2 then 2 give no
                    // update.
                    model.State = state.DrawableIndex;
                    result.UpdatedRockIcons.Add(model);
                }
                // Checked for new and known rocks alike, so a rock that arrives already in the
                // delete state is both landing and to blow. Its model stays stored until
                // DeleteModelsByPositions removes it.
                if (state.DrawableIndex == _slotConfig.Regular.RockDeleteState)
                {
                    result.RockPositionsToDelete.Add(position);
                    result.IconsToBlow.Add(model);
                }
            }
            return Task.FromResult(result);
        }

        public IList<Vector2D> GetIconsVectorByPositions(IList<int> positions)
        {
            // Positions without a rock are dropped, so the result can be shorter than the input;
            // its order follows the input's.
            return positions.Where(_models.ContainsKey).Select(position => _models[position].Icon.GetTransformModel().Position).ToList();
        }

        public void DeleteModelsByPositions(GameComponent holder, IList<int> positions)
        {
            // The filter runs over the whole list before any entry is removed.
            foreach (var position in positions.Where(_models.ContainsKey).ToList())
            {
                holder.RemoveChild(_models[position].Icon);
                _models.Remove(position);
            }
        }

        public void DeleteAllItems(GameComponent iconsHolder)
        {
            // Passes a copy of the keys, because removing entries while walking the live key
            // collection would fail.
            DeleteModelsByPositions(iconsHolder, _models.Keys.ToList());
        }

        public void SetOverlayIconsModelState(int rockState)
        {
            // Only the stored state changes; no icon animation or visibility is touched.
            foreach (var model in _models.Values)
            {
                model.State = rockState;
            }
        }

        public IList<OverlayIconModelWithState> GetOverlayIconsModels()
        {
            return _models.Values.ToList();
        }

        public void DeleteRemovedIcons(GameComponent holder, IDictionary<int, PositionState> states)
        {
            // Any stored position absent from the new states is removed along with its icon.
            DeleteModelsByPositions(holder, _models.Keys.Where(position => !states.ContainsKey(position)).ToList());
        }

        public void HideIcons(IList<int> icons, bool hidden = true)
        {
            // A null list hides nothing; passing hidden as false shows the icons instead.
            foreach (var position in (icons ?? new List<int>()).Where(_models.ContainsKey))
            {
                _models[position].Icon.Visible = !hidden;
            }
        }
    }
}
