/*
 * Controls one counter node in the slot scene, found by name on first use and driven through
 * state-machine events and its text child.
 */
using System;
using ZALVETIA.Machines.Slot.Scene;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Slot.Slot409.ReSpins.Counter
{
	public class Slot409ReSpinsCounter
	{
		private readonly Lazy<ControlNode> _rsCounter;
		private readonly Lazy<BitmapTextNode> _txt;
		
		public string Tag { get; }

		public Slot409ReSpinsCounter(
			string tag,
			string counterName,
			ISlotSceneProvider slotSceneProvider
		)
		{
			Tag = tag;
			// Lazy defers the scene search until the first call, and the text lookup below forces
			// this one first.
			_rsCounter = new Lazy<ControlNode>(() =>
				slotSceneProvider.SlotScene.FindById<ControlNode>(counterName));
			_txt = new Lazy<BitmapTextNode>(() => _rsCounter.Value.FindById<BitmapTextNode>("txt_reSpins"));
		}

		public void Win()
		{
			_rsCounter.Value.PostStateMachineEvent("win");
		}

		public void Hide()
		{
			_rsCounter.Value.PostStateMachineEvent("hide");
		}

		public void Show()
		{
			_rsCounter.Value.PostStateMachineEvent("show");
		}

		public void SetText(long value)
		{
			_txt.Value.TextRenderer.Text = value.ToString();
		}
	}
}
