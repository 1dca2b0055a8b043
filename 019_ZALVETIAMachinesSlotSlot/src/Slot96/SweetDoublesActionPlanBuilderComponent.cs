/*
 * Creates the Sweet Doubles action plan builder and the anticipation borders it uses, and installs
 * the builder in the machine environment. Load must run before ProcessEnvironment, which reads the
 * stored column count and sound scene and hands the borders to the builder. Run stops the borders,
 * so ProcessEnvironment must have run before it.
 */
using System.Linq;
using Evtero.Scene;
using Evtero.Scene.V3;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ReelsEngine;
using Slots.Common;

namespace ZALVETIA.Machines.Slot.Slot.Slot96
{
	internal class SweetDoublesActionPlanBuilderComponent : BaseActionPlanBuilderComponent, Components.IRunnerComponent
	{
		private int _slotColumns;
		private SweetDoublesSpecificAnticipatorBorders _borders;
		private AbstractNode _soundsScene;

		public override void Load(SlotCommon.LoadContext context)
		{
			base.Load(context);
			_slotColumns = context.SlotParams.SlotColumns;
			_soundsScene = context.SoundsScene as AbstractNode;
		}

		public override void ProcessEnvironment()
		{
			// The borders are built on the last anticipator activator.
			var audioReelNode = MachineEnvironment.AnticipatorActivator.Last();
			_borders = new SweetDoublesSpecificAnticipatorBorders(audioReelNode, _slotColumns, _soundsScene);
			MachineEnvironment.AbstractActionPlanBuilder = new SweetDoublesActionPlanBuilder(MachineEnvironment.ReelEngine, MachineEnvironment.LineModel,
				MachineEnvironment.LineRenderObject, MachineEnvironment.AnimationName, MachineEnvironment.AnticipatorActivator, MachineEnvironment.WildActivator,
				MachineEnvironment.FeatureActivator, _graphicsSlotParams.WildIcons, _graphicsSlotParams.WildEnumerator, _borders);
		}

		public void Run(Awaiter<bool> awaiter)
		{
			_borders.Stop();
		}
	}
}
