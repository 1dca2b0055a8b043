using System.Collections.ObjectModel;
using System.Linq;
using ContentSystem;
using ReelsEngine;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;
using Slots.Common;
using Slots.Common.Screen;
using ZALVETIA.Machines.Shared.ServiceFacade;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The environment of a machine that plays several reel engines side by side: what each engine
    /// is made of, in the engines' order.
    /// </summary>
    public class MultiEngineMachineEnvironment : MachineEnvironment
    {
        public MultiEngineMachineEnvironment(LoadContext context, ResponseConverter respConverter, IDispatcher dispatcher,
            IUiControlFactory uiFactory, SpinFacade spinFacade, IMachineServiceFacade serviceFacade,
            SlotUiControlFactory slotUiControlFactory, IContentProvider contentProvider, MultiEngineSlotParams multiSlotParams)
            : base(context, respConverter, dispatcher, uiFactory, spinFacade, serviceFacade, slotUiControlFactory, contentProvider)
        {
            MultiSlotParams = multiSlotParams;
            MultiResponseHolder = new MultiEngineResponseHolder(multiSlotParams.Params.Count);
        }

        public MultiEngineSlotParams MultiSlotParams { get; }

        /// <summary>Each engine's reels config, once the slot's reels config is made.</summary>
        public ReadOnlyCollection<IReelsConfig> MultiReelsConfigs => MultiSlotParams.MultiReelConfigs.AsReadOnly();

        public int EnginesCount => MultiSlotParams.Params.Count;

        /// <summary>The response split over the engines.</summary>
        public MultiEngineResponseHolder MultiResponseHolder { get; }

        /// <summary>The engines, once the multi-engine reel engine component made them.</summary>
        public MultiReelEngines MultiReelEngines { get; set; }

        /// <summary>Each engine's icons' render object, as the engines hold them (137's free spins' animation shows its re-spin engines').</summary>
        public ReadOnlyCollection<IReelsIconsObject> MultiIconRenderObjects =>
            MultiReelEngines.ReelEngines.Select(e => e.IconRenderObject).ToList().AsReadOnly();

        /// <summary>Each engine's animated icons' render object, as the engines hold them.</summary>
        public ReadOnlyCollection<IReelsIconsObject> MultiAnimIconRenderObjects =>
            MultiReelEngines.ReelEngines.Select(e => e.AnimationIconRenderObject).ToList().AsReadOnly();

        /// <summary>Each engine's icon model, where the machine's icon model component made them.</summary>
        public ReadOnlyCollection<IIconModel> MultiIconModels { get; set; }

        /// <summary>Each engine's icon enumerator, where a component made them.</summary>
        public ReadOnlyCollection<IIconEnumerator> MultiIconEnumerators { get; set; }
    }
}
