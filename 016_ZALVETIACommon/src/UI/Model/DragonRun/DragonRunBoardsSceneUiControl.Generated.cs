/*
 * Wraps the board scene that hosts a board. It looks up a content holder node and a sound control
 * node by id, exposes the holder for placing content, and drives the sound control by sending
 * named events to that node's state machine.
 */
namespace ZALVETIA.Common.UI.Model.DragonRun
{
	using Evtero.Fsm;
	using Evtero.Scene.V3;
	using Evtero.Utils;
	using Slots.Common;
	using Slots.Common.Scene.Resources;
	using Slots.Common.Screen;
	[SceneResource("DragonRun/TimePressureGame/boardScene.object")]
	public class DragonRunBoardsSceneUiControl : UiControl
	{
		protected ControlNode _boardContentHolder;
		protected ControlNode _fallReawrdSoundControl;
		
		
		
		public DragonRunBoardsSceneUiControl(AbstractNode rootNode)
			: base(rootNode)
		{
		}
		public static class States
		{
			public const string Empty = "empty";
			public const string SoundOn = "soundOn";
		}
		public ContainerNode ContentHolder
		{
			get { return _boardContentHolder; }
		}
		/// <summary>
		/// Sends the same event as FallReawrdSoundControl_SoundOn; the strings sent by these
		/// methods match the States constants.
		/// </summary>
		public void PlayRewardsFallSound()
		{
			FallReawrdSoundControl_SoundOn();
		}
		public void FallReawrdSoundControl_Empty()
		{
			_fallReawrdSoundControl.StateMachine.SendEvent("empty");
		}
		public void FallReawrdSoundControl_SoundOn()
		{
			_fallReawrdSoundControl.StateMachine.SendEvent("soundOn");
		}
		protected override void InitializeComponents()
		{
			_boardContentHolder = _sceneObject.FindById<ControlNode>("BoardContentHolder");
			_fallReawrdSoundControl = _sceneObject.FindById<ControlNode>("fallReawrdSoundControl");
			base.InitializeComponents();
		}
	}
}
