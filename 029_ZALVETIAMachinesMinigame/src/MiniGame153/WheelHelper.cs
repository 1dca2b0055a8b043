/*
 * Builds the timed actions for one wheel spin. The start action creates a controller for the
 * scene's wheel_N object, starts it and waits StartDuration. The stop action waits
 * RotationDuration and then asks the controller to stop on the chosen sector. The controller's
 * stop and sector-change events are passed on through WheelStopped together with the wheel and
 * response.
 */
using System;
using System.Linq;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.SlotCommon.Slot106;
using MinigameEngine.Infrastructure.Interface;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Minigame.MiniGame153
{
	
	public class WheelHelper<T>
	{
		private const string WheelTemplate = "wheel_{0}";
		public event Action<WheelInfo, T> WheelStopped;

		public AbstractIntervalAction GetStartWheelAnimation(WheelInfo wheel, T response, IMiniGame miniGame)
		{
			var createControllerAction = new FuncIntervalAction(() =>
			{
				wheel.Controller = CreateRotationController(wheel, response, miniGame.CurrentRound.Scene);
				StartWheel(wheel, response);
			});
			return new SequenceInterval(
					createControllerAction,
					new DelayAction(wheel.StartDuration)
				);
		}

		public AbstractIntervalAction GetStopWheelAnimation(WheelInfo wheel, int sectorToStop)
		{
			var delay = 0;
			// Relies on the start action having run first, because Controller is assigned only
			// there.
			var stopWheelAction = new FuncIntervalAction(() => wheel.Controller.Stop(sectorToStop, wheel.StopDuration, out delay));
			return new SequenceInterval(
					GetRotateWheelAnimation(wheel),
					stopWheelAction
				);
		}

		private AbstractIntervalAction GetRotateWheelAnimation(WheelInfo wheel)
		{
			return new DelayAction(wheel.RotationDuration);
		}

		private void StartWheel(WheelInfo wheel, T response)
		{
			wheel.Controller.Start(wheel.StartDuration, wheel.RotationFrequency);
			// Each start creates a new controller, so these handlers belong to that controller
			// alone.
			wheel.Controller.WheelStopped += () => WheelStopped(wheel, response);
			wheel.Controller.SectorChanged += wheel.SectorChanged;
		}

		private IWheelController CreateRotationController(WheelInfo wheel, T response, GameComponent scene)
		{
			var wheelName = string.Format(WheelTemplate, wheel.Index);
			return new RobinHoodWheelController(scene.FindById(wheelName), wheel.SectorsCount);
		}
	}
}
