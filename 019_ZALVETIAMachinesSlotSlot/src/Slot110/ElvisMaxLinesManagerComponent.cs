/*
 * On initialization, sets the bet manager to maximum lines and broadcasts LinesChanged with line
 * activation and drawing both off.
 */
using ZALVETIA.Machines.Managers;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.Events.BetEvents;


namespace ZALVETIA.Machines.Slot.Slot.Slot110
{
	internal class ElvisMaxLinesManagerComponent : SlotComponent
	{
		public override void Initialize()
		{
			GameFeatureManager configurator = MachineEnvironment.BetManager;
			configurator.SetMaxLines();

			var message = new LinesChanged(configurator.LinesCount, configurator.TotalFeatureValue, activateLine: false)
			{
				Draw = false
			};

			MachineEnvironment.EventAggregator.SendMessageAsync(message);
		}
	}
}
