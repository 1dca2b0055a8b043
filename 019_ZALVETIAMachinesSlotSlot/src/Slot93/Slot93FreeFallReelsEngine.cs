/*
 * Free-fall reels engine that swaps in the Slot93 easing config and builds its after-acceleration
 * system with the negated symbol height, for example -150 for symbols 150 high. Everything else
 * comes from the base engine.
 */
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot57;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57;
using Evtero;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
	internal class Slot93FreeFallReelsEngine : FreeFallReelsEngine
	{
		public Slot93FreeFallReelsEngine(Game game, IReelsIconsObject iconRenderObject, IReelsIconsObject animIconRenderObject,
			IIconModel iconModel, IReelsConfig config, IIconEnumerator iconEnumerator, bool fixFirstLineShift)
			: base(
				game, iconRenderObject, animIconRenderObject, iconModel, config, iconEnumerator, fixFirstLineShift)
		{
		}

		protected override void CreateInternalConfig(IReelsConfig config)
		{
			InternalConfig = new Slot93FreeFallInternalReelsConfig(config);
		}

		protected override AfterAccelerationSystem CreateAfterAccelerationSystem()
		{
			return new AfterAccelerationSystem(EntitiesEngine, InternalConfig, -ReelConfig.SymbolSize.Y);
		}
	}
}
