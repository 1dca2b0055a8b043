/*
 * Builds the Slot67 icon model after loading the icons scene and running InitializeIcons. It
 * passes the resource convention's name patterns, the super symbols, the slot row count as the
 * reel count argument, and a bonus id list holding only 0.
 */
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot67
{
	internal class Slot67IconModelComponent : ZALVETIA.Machines.Slot.EnvironmentComponents.DefaultIconModelComponent
	{
		protected override IIconModel CreateIconModel()
		{
			_icons = _resourceFactory.Load<AbstractNode>(_slotParams.ResourceConvention.IconsSceneName);
			InitializeIcons();

			var nameConvention = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern,
			                                                   _slotParams.ResourceConvention.AnimIconNamePattern);
			var iconModel = new Slot67IconModel(_icons,
			                                    _scene,
			                                    nameConvention,
			                                    _slotParams.SuperSymbols,
			                                    _slotParams.SlotRows,
			                                    new System.Collections.Generic.List<int>() {0},
			                                    _slotParams.ResourceConvention.AnimationName);
			return iconModel;
		}
	}
}
