/*
 * Cheat touch area whose placeholder id is the icons holder name with "_0" appended.
 */
using ZALVETIA.Machines.Slot.CheatArea;

namespace ZALVETIA.Machines.Slot.Slot.Slot200
{
	internal class Slot200MultiEngineReelsTouchAreaComponent : MultiEngineReelsTouchAreaComponent
	{
		public Slot200MultiEngineReelsTouchAreaComponent(int cheatIconHolderIndex)
			: base(cheatIconHolderIndex)
		{
		}

		/// <summary>
		/// A holder name of X gives the placeholder X_0.
		/// </summary>
		protected override string CheatAreaPlaceholderTemplate => $"{base.MachineEnvironment.SlotParams.ResourceConvention.IconsHolderName}_0";
	}
}
