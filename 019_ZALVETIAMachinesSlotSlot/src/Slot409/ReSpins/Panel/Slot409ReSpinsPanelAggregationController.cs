/*
 * Looks up re-spins panels by their Tag and forwards each call, with its arguments unchanged, to
 * the panel with that tag. The tag map is built once from the panels given to the constructor, and
 * ToDictionary throws if two panels share a tag. An unknown tag throws KeyNotFoundException from
 * the indexer. An unknown chest type on a known panel, by contrast, is ignored by the panel
 * itself.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Chest;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Panel
{
    public class Slot409ReSpinsPanelAggregationController
    {
        private readonly IDictionary<string, Slot409ReSpinsPanel> _reSpinsPanelsByTag;

        /// <summary>
        /// Passing no panels gives an empty map, so every later call on this controller throws.
        /// </summary>
        public Slot409ReSpinsPanelAggregationController(params Slot409ReSpinsPanel[] reSpinsPanels)
        {
            _reSpinsPanelsByTag = reSpinsPanels.ToDictionary(i => i.Tag, i => i);
        }
        
        public void Anim(string tag, Slot409ChestType chestType) =>
            _reSpinsPanelsByTag[tag].Anim(chestType);

        public void Hide(string tag, Slot409ChestType chestType) =>
            _reSpinsPanelsByTag[tag].Hide(chestType);

        public void Static(string tag, Slot409ChestType chestType) =>
            _reSpinsPanelsByTag[tag].Static(chestType);
        
        public Task AnimAsync(string tag, Slot409ChestType chestType, CancellationToken token) =>
            _reSpinsPanelsByTag[tag].AnimAsync(chestType, token);

        public Task HideAsync(string tag, Slot409ChestType chestType, CancellationToken token) =>
            _reSpinsPanelsByTag[tag].HideAsync(chestType, token);

        public Task StaticAsync(string tag, Slot409ChestType chestType, CancellationToken token) =>
            _reSpinsPanelsByTag[tag].StaticAsync(chestType, token);

        public void Show(string tag) => 
            _reSpinsPanelsByTag[tag].Show();
        
        public void Highlight(string tag, Slot409ChestType chestType) =>
            _reSpinsPanelsByTag[tag].Highlight(chestType);

        public void Default(string tag) => 
            _reSpinsPanelsByTag[tag].Default();

        public void SetValue(string tag, Slot409ChestType chestType, double value) => 
            _reSpinsPanelsByTag[tag].SetValue(chestType, value);

        /// <summary>
        /// Adds onto that chest's running total on the panel; use SetValue to start from a fixed
        /// amount.
        /// </summary>
        public void AddValue(string tag, Slot409ChestType chestType, double value) =>
            _reSpinsPanelsByTag[tag].AddValue(chestType, value);
    }
}
