/*
 * Creates the Halloween icon model and keeps its magic-orb flag in step with the free-spin state
 * provider. CreateIconModel wraps the base symbol model and stores the wrapper, which both event
 * handlers then write to. For that reason the model must exist before any FreeSpin or EndFreeSpin
 * event arrives.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenIconModelComponent : SymbolIconModelComponent
    {
        private readonly HalloweenFreeSpinStateProvider _freeSpinStateProvider;
        private readonly List<IconDescr> _wildIcons;
        private readonly List<Symbol> _superSymbols;
        private HalloweenIconModel _iconModel;

        public HalloweenIconModelComponent(List<IconDescr> wildIcons, List<Symbol> superSymbols,
            HalloweenFreeSpinStateProvider freeSpinStateProvider)
        {
            _wildIcons = wildIcons;
            _superSymbols = superSymbols;
            _freeSpinStateProvider = freeSpinStateProvider;
        }

        public override void Subscribe()
        {
            _freeSpinStateProvider.FreeSpin += OnFreeSpin;
            _freeSpinStateProvider.EndFreeSpin += OnEndFreeSpin;
        }

        private void OnFreeSpin(bool isMagicOrb)
        {
            // _iconModel is null until CreateIconModel has run, so an earlier event would throw
            // here.
            _iconModel.IsMagicOrbFsMode = isMagicOrb;
        }

        private void OnEndFreeSpin()
        {
            // Ending free spins always restores regular icons, whatever mode was active.
            _iconModel.IsMagicOrbFsMode = false;
        }

        public override void Unsubscribe()
        {
            // Removes the same handler instances that Subscribe added, so paired calls do not
            // stack handlers.
            _freeSpinStateProvider.FreeSpin -= OnFreeSpin;
            _freeSpinStateProvider.EndFreeSpin -= OnEndFreeSpin;
        }

        protected override IIconModel CreateIconModel()
        {
            // The cast requires the base component to return a SymbolIconModel; any other type
            // throws InvalidCastException.
            _iconModel = new HalloweenIconModel(_wildIcons, _superSymbols, (SymbolIconModel)base.CreateIconModel());
            return _iconModel;
        }
    }
}
