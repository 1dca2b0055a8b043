/*
 * Award zone controller for this slot. It keeps all behaviour of the shared AwardZoneController
 * and adds one cleanup step. It takes a shared data storage next to the base dependencies only so
 * it can remove the "RespinFakeReels" entry when disposed, which stops that entry from outliving
 * the controller.
 */
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Config;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Controller;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Model;
using ZALVETIA.Machines.Shared.Slot.AwardZone.Providers;
using ZALVETIA.Machines.Shared.Slot.ReelEngineInfra;
using ZALVETIA.Machines.Shared.SharedServices;
using ZALVETIA.Machines.Slot.Scene;
using Evtero;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.AwardZone
{
	public class Slot417AwardZoneController : AwardZoneController
	{
		private readonly ISlotSharedDataStorage _sharedDataStorage;
		
		public Slot417AwardZoneController(
			ISlotSceneProvider slotSceneProvider, 
			IResponseProvider<IStartGameAwardZoneResponse> startGameAwardZoneProvider,
			IResponseProvider<SpinResponse> spinResponseProvider, 
			ISlotUiControlFactory slotUiControlFactory, 
			IFramePulse framePulse,
			IReelEngineHelper reelEngineHelper, 
			IAwardZoneAnimationsProvider awardZoneAnimationsProvider,
			IAwardZoneStructureConfig awardZoneStructureConfig,
			IMachineOpenPopupManager openPopupManager,
			IStageHolder stageHolder,
			ISlotSharedDataStorage sharedDataStorage) 
			: base(slotSceneProvider, startGameAwardZoneProvider, spinResponseProvider, slotUiControlFactory, framePulse, reelEngineHelper, awardZoneAnimationsProvider, awardZoneStructureConfig, openPopupManager, stageHolder)
		{
			_sharedDataStorage = sharedDataStorage;
		}

		public override void Dispose()
		{
			base.Dispose();
			// Runs after the base cleanup, so the shared entry is removed even after the base has
			// released its own resources.
			_sharedDataStorage.Clear("RespinFakeReels");
		}
	}
}
