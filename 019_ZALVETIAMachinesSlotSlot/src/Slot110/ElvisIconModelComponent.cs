/*
 * Creates the icon model for this slot, loading the icon scene first because the model is built
 * from _icons.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero.Scene.V2;
using ReelsEngine;


namespace ZALVETIA.Machines.Slot.Slot.Slot110
{
	internal class ElvisIconModelComponent : RightIconModelComponent
	{
		protected override IIconModel CreateIconModel()
		{
			LoadIconScene();
			return new ElvisIconModel(_icons as SceneObject, _soundsScene as SceneObject, NameConvention,
				_slotParams.ResourceConvention.AnimationName);
		}
	}
}
