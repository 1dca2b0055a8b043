/*
 * Shared base for Slot156 progress panels. Initialize takes the reel engine, the icon model and a
 * frame-driven action launcher from the machine environment and initializes the icons finder.
 * Derived panels call it first, before they animate anything.
 */
using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Components.ProgressPanel;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.Slot.Slot134.SubstituteWild;
using Evtero;
using ReelsEngine;
using ReelsEngine.BaseGame;
using Slots.Common.API.Model.Machine;
using Slots.Common.Utils;

namespace ZALVETIA.Machines.Slot.Slot.Slot156
{
    internal abstract class Slot156ProgressPanelBase<TProgressPanelView> : ProgressPanel<TProgressPanelView> where
        TProgressPanelView : Slot156ProgressPanelViewBase
    {
        protected readonly IIconsFinder _iconsFinder;
        protected ReelEngine _reelEngine;
        protected IIconModel _iconModel;
        protected int _explodingAnimationDuration;
        protected ActionLauncher _actionLauncher;
        protected const int PauseBeforeFallDinamites = 1000;

        protected Slot156ProgressPanelBase(TProgressPanelView view, List<int> progressIcons,
            IIconsFinder iconsFinder) : base(view, progressIcons)
        {
            _iconsFinder = iconsFinder;
        }

        public override void Initialize(ProgressiveState progressiveState, MachineEnvironment machineEnvironment)
        {
            base.Initialize(progressiveState, machineEnvironment);
            _reelEngine = machineEnvironment.ReelEngine;
            _iconModel = machineEnvironment.IconModel;
            _iconsFinder.Initialize(machineEnvironment);
            _actionLauncher = new ActionLauncher(machineEnvironment.Game.FramePulse,
                machineEnvironment.CancellationTokenSource);
        }

        protected Vector2D GetIconTopLeftPosition(IconIndex icon)
        {
            var holderPosition = _reelEngine.ReelConfig.SlotPosition;
            var iconSize = _reelEngine.ReelConfig.SymbolSize;
            return holderPosition + new Vector2D(icon.Reel * iconSize.X, icon.Line * iconSize.Y) -
                   _view.HolderPosition;
        }
    }
}
