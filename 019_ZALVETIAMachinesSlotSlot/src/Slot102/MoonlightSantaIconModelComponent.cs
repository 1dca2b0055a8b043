/*
 * Builds the icon model. It loads the icons scene named by the resource convention and initializes
 * the icons. It then makes a name convention from the static and animated patterns and returns a
 * RightIconModel with the single configured animation name.
 */
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;
using Evtero;
using Evtero.Scene.V2;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot102
{
	internal class MoonlightSantaIconModelComponent : DefaultIconModelComponent
	{
		protected override IIconModel CreateIconModel()
		{
			//icons
			_icons = _resourceFactory.Load<SceneObject>(_slotParams.ResourceConvention.IconsSceneName);
			// This call comes after _icons is assigned from the loaded scene.
			InitializeIcons();
			var iconNaming = new DefaultIconNameConvention(_slotParams.ResourceConvention.StaticIconNamePattern,
				_slotParams.ResourceConvention.AnimIconNamePattern);

			var iconModel = new RightIconModel(_icons, _scene, iconNaming, new[]
			{
				_slotParams.ResourceConvention.AnimationName,
			});

			return iconModel;
		}
	}
}
