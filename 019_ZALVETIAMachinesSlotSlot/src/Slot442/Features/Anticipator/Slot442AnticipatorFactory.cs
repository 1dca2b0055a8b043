/*
 * Builds one composite anticipator per anticipated reel. It creates and initializes a
 * Slot442AnticipatorUiControl, shifts it horizontally to the reel's column, and attaches it to the
 * "anticipators_0" container. It pairs the control with a dispose anticipator, a reel acceleration
 * anticipator using the configured speed and duration, and an acceleration sound anticipator. The
 * container and the "anticipationStart" sound are found lazily on the first CreateAsync, not at
 * construction, and are then reused for every later anticipator.
 */
using ReelsEngine.V2ToV3Migration;
using System.Collections.Generic;
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Shared.Slot.Anticipation.Config;
using ZALVETIA.Machines.Shared.Slot.Anticipation.ReelAnticipator;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot442.Features.Anticipator.Ui;
using Evtero;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Utils.Machines;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;

namespace ZALVETIA.Machines.Slot.Slot.Slot442.Features.Anticipator
{
    public class Slot442AnticipatorFactory : IReelAnticipatorFactory
    {
        private const string AnticipationContainerId = "anticipators_0";

        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IMultiReelEngine _multiReelEngine;
        private readonly IAnticipationConfig _anticipationConfig;
        private readonly Lazy<ContainerNode> _regularAnticipatorHolder;
        private readonly Lazy<SoundPlayerNode> _anticipationSound;

        public Slot442AnticipatorFactory(ISlotSceneProvider slotSceneProvider,
            ISlotUiControlFactory controlFactory,
            IMultiReelEngine multiReelEngine,
            IAnticipationConfig anticipationConfig)
        {
            _controlFactory = controlFactory;
            
            _multiReelEngine = multiReelEngine;
            _anticipationConfig = anticipationConfig;
            
            _regularAnticipatorHolder =
                new Lazy<ContainerNode>(() => slotSceneProvider.SlotScene.FindById<ContainerNode>(AnticipationContainerId));

            _anticipationSound = new Lazy<SoundPlayerNode>(() =>
                slotSceneProvider.SoundScene.FindById<ControlNode>("anticipationStart").GetSound());
        }

        public async Task<IReelAnticipator> CreateAsync(IReelAnticipationResult result, CancellationToken token)
        {
            // Cancellation is checked before any control is created, so a cancelled request leaves
            // the scene untouched.
            token.ThrowIfCancellationRequested();

            var anticipators = new List<IReelAnticipator>();
            var anticipatorUi =
                await _controlFactory.CreateAndInitializeAsync<Slot442AnticipatorUiControl>(token).WithCancellation(token);
            // The x offset is the symbol width times the reel index, and y stays 0. For example, a
            // symbol width of 200 and reel index 3 give x = 600.
            anticipatorUi.TransformModel.Position = new Vector2D(GetReelEngine().ReelConfig.SymbolSize.X * result.ReelIndex, 0);

            _regularAnticipatorHolder.Value.AddChild(anticipatorUi);

            // The dispose anticipator receives the same holder and control that were just linked,
            // so it can act on that pair.
            anticipators.Add(new DisposeReelAnticipator<Slot442AnticipatorUiControl>(
                _regularAnticipatorHolder.Value,
                anticipatorUi));

            anticipators.Add(new ReelAccelerateAnticipator(GetReelEngine(), result.ReelIndex, _anticipationConfig.SpinSpeed,
                _anticipationConfig.AccelerationDuration));

            anticipators.Add(new AccelerateSoundReelAnticipator(_anticipationSound.Value));

            return new CompositeReelAnticipator(anticipators);
        }

        private IReelEngine GetReelEngine()
        {
            // Uses the first active engine. First throws InvalidOperationException when no engine
            // is active, so one must be active whenever anticipation is created.
            return _multiReelEngine.ReelEngines.First(x => x.Active);
        }
    }
}
