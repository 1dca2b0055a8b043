/*
 * Triggers the slot's intro animations by posting a state machine event to the "intro_anim" node
 * of the slot scene. The base-game intro and the respin intro each post a different event. Each
 * method returns an action that waits for the animation rather than starting it at once. The node
 * is looked up lazily, on the first call.
 */
using System;
using Evtero.Actions.Interval;
using Evtero.Ext;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Scene;

namespace ZALVETIA.Machines.Slot.Slot.Slot417.Features.IntroAnimation
{
	public class Slot417IntroAnimationController
	{
		private const string IntroAnimHolder = "intro_anim";
		private const string BalloonBg = "balloon_bg";
		private const string BalloonRs = "balloon_rs";

		private readonly Lazy<ControlNode> _introAnimationHolder;

		public Slot417IntroAnimationController(ISlotSceneProvider slotSceneProvider)
		{
			_introAnimationHolder = new Lazy<ControlNode>(() => slotSceneProvider.SlotScene.FindById<ControlNode>(IntroAnimHolder));
		}

		public AbstractIntervalAction PlayBaseGameIntro()
		{
			return _introAnimationHolder.Value.PostStateMachineEventAndWait(BalloonBg);
		}

		public AbstractIntervalAction PlayReSpinIntro()
		{
			return _introAnimationHolder.Value.PostStateMachineEventAndWait(BalloonRs);
		}
	}
}
