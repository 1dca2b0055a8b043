/*
 * Runs a popup that resolves to a bool. OK closes it with false and INFO closes it with true. The
 * button labels are set in code at initialization. The close button only gets a state method here
 * and no Clicked handler. The title and the text lines are looked up but their text is left as the
 * scene defines it.
 */
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.Popups
{
	[SceneResource("Popups/sceneKeepFavoriteGames.object")]
	public class KeepFavoriteGamesPopup : PopupV3<bool>
	{
		/// <summary>
		/// Event names for the buttons' state machines: up for the normal look and dis for the
		/// disabled look.
		/// </summary>
		public static class States
		{
			public const string Up = "up";
			public const string Dis = "dis";
		}

		protected ControlNode _keepFavoriteGames;
		protected ButtonNode _closeBtn;
		protected ButtonNode _okBtn;
		protected ButtonNode _infoBtn;
		protected BitmapTextNode _titleText;
		protected BitmapTextNode _lableText;
		protected BitmapTextNode _line0;
		protected BitmapTextNode _line1;
		protected BitmapTextNode _line2;
		protected BitmapTextNode _line3;
		protected BitmapTextNode _line4;
		protected ControlNode _popup_bounds;
		protected BitmapTextNode _okBtnBtnName;
		protected BitmapTextNode _infoBtnBtnName;
		
		public KeepFavoriteGamesPopup(ContainerNode node)
			: base(node)
		{
		}

		/// <summary>
		/// Setting the labels here overrides whatever text the scene holds for the two BtnName
		/// nodes.
		/// </summary>
		protected override void OnInitialize()
		{
			base.OnInitialize();

			_okBtnBtnName.TextRenderer.Text = "OK";
			_okBtn.Clicked += OkBtnClicked;

			_infoBtnBtnName.TextRenderer.Text = "INFO";
			_infoBtn.Clicked += InfoBtnClicked;
		}

		/// <summary>
		/// OK returns false, so callers treat true as "INFO was chosen" rather than as
		/// confirmation.
		/// </summary>
		private void OkBtnClicked()
		{
			Close(false);
		}

		private void InfoBtnClicked()
		{
			Close(true);
		}

		public void CloseBtn_Up()
		{
			_closeBtn.StateMachine.SendEvent(States.Up);
		}

		public void OkBtn_Up()
		{
			_okBtn.StateMachine.SendEvent(States.Up);
		}

		public void OkBtn_Dis()
		{
			_okBtn.StateMachine.SendEvent(States.Dis);
		}

		public void InfoBtn_Up()
		{
			_infoBtn.StateMachine.SendEvent(States.Up);
		}

		public void InfoBtn_Dis()
		{
			_infoBtn.StateMachine.SendEvent(States.Dis);
		}

		/// <summary>
		/// Both BtnName lookups are scoped to their own button, since the two nodes share the same
		/// id.
		/// </summary>
		protected override void InitializeComponents()
		{
			_keepFavoriteGames = _sceneObject.FindById<ControlNode>("KeepFavoriteGames");
			_closeBtn = _keepFavoriteGames.FindById<ButtonNode>("CloseBtn");
			_okBtn = _keepFavoriteGames.FindById<ButtonNode>("OkBtn");
			_infoBtn = _keepFavoriteGames.FindById<ButtonNode>("InfoBtn");
			_titleText = _keepFavoriteGames.FindById<BitmapTextNode>("TitleText");
			_lableText = _keepFavoriteGames.FindById<BitmapTextNode>("LableText");
			_line0 = _keepFavoriteGames.FindById<BitmapTextNode>("line0");
			_line1 = _keepFavoriteGames.FindById<BitmapTextNode>("line1");
			_line2 = _keepFavoriteGames.FindById<BitmapTextNode>("line2");
			_line3 = _keepFavoriteGames.FindById<BitmapTextNode>("line3");
			_line4 = _keepFavoriteGames.FindById<BitmapTextNode>("line4");
			_popup_bounds = _keepFavoriteGames.FindById<ControlNode>("popup_bounds");
			_okBtnBtnName = _okBtn.FindById<BitmapTextNode>("BtnName");
			_infoBtnBtnName = _infoBtn.FindById<BitmapTextNode>("BtnName");
			base.InitializeComponents();
		}
	}
}
