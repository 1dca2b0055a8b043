/*
 * Drives one re-spins panel in the scene and its chest children by posting named state-machine
 * events and writing coin totals into each chest's text. The panel, chest and text nodes are found
 * lazily: the scene is searched only on first use, and each result is then kept. Only chest types
 * passed to the constructor are handled. Calls for any other type return at once, and the async
 * variants then return a completed task. Tag identifies the panel to
 * Slot409ReSpinsPanelAggregationController.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot409.Model.Chest;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Helpers;
using Slots.Common.Utils;
using TypeExtensions = Slots.Common.Utils.TypeExtensions;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Panel
{
    public class Slot409ReSpinsPanel
    {
        private readonly Lazy<ControlNode> _panel;
        /// <summary>
        /// Chest node per chest type, filled only in the constructor; its keys decide which chest
        /// types every method below accepts.
        /// </summary>
        private readonly IDictionary<Slot409ChestType, Lazy<ControlNode>> _chestNodeByType = new Dictionary<Slot409ChestType, Lazy<ControlNode>>();
        private readonly IDictionary<Slot409ChestType, Lazy<BitmapTextNode>> _textNodeByType = new Dictionary<Slot409ChestType, Lazy<BitmapTextNode>>();
        
        private double _coinsValue;
        /// <summary>
        /// Last total set or added per chest type; a type has no entry until SetValue or AddValue
        /// first runs for it.
        /// </summary>
        private readonly IDictionary<Slot409ChestType, double> _coinsValueByType = new Dictionary<Slot409ChestType, double>();

        public string Tag { get; }

        public Slot409ReSpinsPanel(string tag, string reSpinsPanelName, ISlotSceneProvider slotSceneProvider, params Slot409ChestType[] chestTypes)
        {
            Tag = tag;

            _panel = new Lazy<ControlNode>(() => slotSceneProvider.SlotScene.FindById<ControlNode>(reSpinsPanelName));

            // A chest type listed twice simply replaces its earlier entries in both dictionaries.
            foreach (Slot409ChestType type in chestTypes)
            {
                // Node ids come from the lower-cased chest type value, e.g. a value "Abc" gives
                // the child "abc_chest" under the panel.
                string chest = type.Value().ToLowerInvariant();
                
                _chestNodeByType[type] = new Lazy<ControlNode>(() => _panel.Value.FindById<ControlNode>(chest + "_chest"));
                // The text lookup goes through the chest's own lazy node, so resolving the text
                // also resolves the chest.
                _textNodeByType[type] = new Lazy<BitmapTextNode>(() => _chestNodeByType[type].Value.FindById<BitmapTextNode>("txt"));
            }
        }

        public void Anim(Slot409ChestType chestType)
        {
            if (!_chestNodeByType.ContainsKey(chestType))
            {
                return;
            }
            
            _chestNodeByType[chestType].Value.PostStateMachineEvent("anim");
        }

        public void Hide(Slot409ChestType chestType)
        {
            if (!_chestNodeByType.ContainsKey(chestType))
            {
                return;
            }
            
            _chestNodeByType[chestType].Value.PostStateMachineEvent("hide");
        }

        public void Static(Slot409ChestType chestType)
        {
            if (!_chestNodeByType.ContainsKey(chestType))
            {
                return;
            }
            
            _chestNodeByType[chestType].Value.PostStateMachineEvent("static");
        }

        /// <summary>
        /// Awaits the "anim" event on the chest's state machine instead of posting it and
        /// returning, as Anim does.
        /// </summary>
        public Task AnimAsync(Slot409ChestType chestType, CancellationToken token)
        {
            if (!_chestNodeByType.ContainsKey(chestType))
            {
                return Task.CompletedTask;
            }

            return _chestNodeByType[chestType].Value.PostStateMachineEventAsync("anim", token).WithCancellation(token);
        }

        public Task HideAsync(Slot409ChestType chestType, CancellationToken token)
        {
            if (!_chestNodeByType.ContainsKey(chestType))
            {
                return Task.CompletedTask;
            }

            return _chestNodeByType[chestType].Value.PostStateMachineEventAsync("hide", token).WithCancellation(token);
        }

        public Task StaticAsync(Slot409ChestType chestType, CancellationToken token)
        {
            if (!_chestNodeByType.ContainsKey(chestType))
            {
                return Task.CompletedTask;
            }

            return _chestNodeByType[chestType].Value.PostStateMachineEventAsync("static", token).WithCancellation(token);
        }

        /// <summary>
        /// Show and Default post to the panel node itself, not to a chest, so they take no chest
        /// type.
        /// </summary>
        public void Show()
        {
            _panel.Value.PostStateMachineEvent("show");
        }
        
        public void Highlight(Slot409ChestType chestType)
        {
            if (!_chestNodeByType.ContainsKey(chestType))
            {
                return;
            }
            
            _chestNodeByType[chestType].Value.PostStateMachineEvent("highlight");
        }

        public void Default()
        {
            _panel.Value.PostStateMachineEvent("default");
        }

        /// <summary>
        /// Each chest type of the panel keeps its own running total, so adding to one chest
        /// carries on from the value last set on that chest.
        /// </summary>
        public void AddValue(Slot409ChestType chestType, double value)
        {
            if (!_chestNodeByType.ContainsKey(chestType))
            {
                return;
            }
            
            // TryGetValue leaves coins at 0 when the chest has no total yet; adding 5 then gives
            // 5, and adding 3 next gives 8.
            _coinsValueByType.TryGetValue(chestType, out double coins);
            _coinsValue = coins + value;
            _coinsValueByType[chestType] = _coinsValue;

            // Only this chest's text is changed, and it shows this chest's own total.
            _textNodeByType[chestType].Value.TextRenderer.Text = Format(_coinsValue);
        }

        public void SetValue(Slot409ChestType chestType, double value)
        {
            if (!_chestNodeByType.ContainsKey(chestType))
            {
                return;
            }
            
            // Overwrites the total, so a later AddValue continues from this value, e.g. SetValue
            // 10 then AddValue 2 shows 12.
            _coinsValue = value;
            _coinsValueByType[chestType] = value;

            _textNodeByType[chestType].Value.TextRenderer.Text = Format(value);
        }
        
        /// <summary>
        /// Shared by SetValue and AddValue so both render totals with the same shortening and
        /// rounding.
        /// </summary>
        private string Format(double value) =>
            value.ToShortenedString(3, 1, "#.#", TypeExtensions.RoundingMode.Awayfromzero);
    }
}
