/*
 * Settings popup built from the Settings scene object. It closes with a SettingsPopupResult that
 * names the action that ended it and carries the notification and keep-screen-active toggles. The
 * caller pushes account state into the widgets through ApplySettings, which picks one ConnectType
 * state-machine event from the authentication state and credential types. ApplySettings also hides
 * the keep-screen block on request and shows or hides the bonus coin count. OnInitialize wires the
 * buttons, each with a sound subscription. Sign-out and the two connect buttons close the popup,
 * while copy and the notification toggle open nested modal popups through the view context
 * factory.
 */
using ZALVETIA.Common.UserInterface.Factory;
using Evtero;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Fsm;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Evtero.Content;
using Slots.Common.Authentication.Model;
using Slots.Common.Scene.Resources;
using Evtero.Scene.V3;
using Slots.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UserInterface.Popups
{
	[SceneResource("Popups/Settings@.object", SceneAspect.AspectRatio)]
	public class SettingsPopup : PopupV3<SettingsPopupResult>
	{
		private readonly IScreenFactory _screenFactory;
		private readonly IClipboardManager _clipboardManager;
		private readonly SoundManager _soundManager;
		private readonly IViewContextFactory _viewContextFactory;
		/// <summary>
		/// Set by ApplySettings and copied to the clipboard as decimal text. It stays 0 until
		/// ApplySettings runs.
		/// </summary>
		private long _userDbId;

		/// <summary>
		/// Starts with an empty handler, so FreeUpStorageInfoBtnClicked can invoke it without a
		/// null check.
		/// </summary>
		public event Action FreeUpStorageInfoClick = () => { };

		protected ControlNode _settings;
		protected ControlNode _freeUpStorage;
		protected ControlNode _connectType;
		protected BitmapTextNode _idText;
		protected BitmapTextNode _notificationText;
		protected ControlNode _keepScreenContainer;
		protected CheckBoxNode _notificationBtn;
		protected ButtonNode _copyToClipboardBtn;
		protected ButtonNode _closeBtn;
		protected ControlNode _popup_bounds;
		protected BitmapTextNode _freeUpStorageText;
		protected ButtonNode _infoBtn;
		protected ControlNode _coinsState;
		protected BitmapTextNode _loginText;
		protected ButtonNode _facebookConnectButton;
		protected ButtonNode _elleZoButton;
		protected ButtonNode _signOutBtn;
		protected BitmapTextNode _keepScreenActiveText;
		protected CheckBoxNode _keepScreenActiveBtn;
		protected BitmapTextNode _copyBtnName;
		/// <summary>
		/// FindAllById collects every BtnName0 text under the checkbox rather than one node.
		/// </summary>
		protected IReadOnlyCollection<BitmapTextNode> _notificationBtnBtnName0;
		protected BitmapTextNode _countCoins;
		protected BitmapTextNode _infoBtnBtnName;
		protected BitmapTextNode _signOutBtnBtnName;
		protected IReadOnlyCollection<BitmapTextNode> _keepScreenActiveBtnBtnName0;

		public SettingsPopup(ContainerNode node, IScreenFactory screenFactory,
			IClipboardManager clipboardManager, SoundManager soundManager, IViewContextFactory viewContextFactory) : base(node)
		{
			_screenFactory = screenFactory;
			_clipboardManager = clipboardManager;
			_soundManager = soundManager;
			_viewContextFactory = viewContextFactory;
		}

		/// <summary>
		/// Nodes used here must already be resolved by InitializeComponents. _closeBtn gets no
		/// Clicked handler here. _keepScreenActiveBtn only gets a sound, because its value is read
		/// only when a result is built.
		/// </summary>
		protected override void OnInitialize()
		{
			base.OnInitialize();

			_notificationBtn.Clicked += NotificationBtnOnClicked;
			_soundManager.Subscribe(_notificationBtn);

			_soundManager.Subscribe(_signOutBtn);
			_signOutBtn.Clicked += SignOutButtonOnClicked;

			_soundManager.Subscribe(_facebookConnectButton);
			_facebookConnectButton.Clicked += ConnectBtnOnClicked;

			_soundManager.Subscribe(_elleZoButton);
			_elleZoButton.Clicked += ConnectToOneBtnOnClicked;

			_soundManager.Subscribe(_copyToClipboardBtn);
			_copyToClipboardBtn.Clicked += CopyToClipboardBtnOnClicked;

			_soundManager.Subscribe(_keepScreenActiveBtn);
			_soundManager.Subscribe(_infoBtn);
			_infoBtn.Clicked += FreeUpStorageInfoBtnClicked;
		}

		private void FreeUpStorageInfoBtnClicked()
		{
			FreeUpStorageInfoClick.Invoke();
		}

		/// <summary>
		/// The id is copied before the confirmation popup is awaited, so the copy happens even if
		/// showing the popup is cancelled. Cancellation is swallowed because this async void
		/// handler has no caller to report to.
		/// </summary>
		private async void CopyToClipboardBtnOnClicked()
		{
			try
			{
				_clipboardManager.CopyText(_userDbId.ToString());
				var popup = await _screenFactory.ClipboardSuccessPopup();
				await _viewContextFactory.GetViewContextV3(this).ShowModalPopupV3Async<bool>(popup, CancellationToken.None);
			}
			catch (OperationCanceledException) { }
		}

		/// <summary>
		/// A checked notification box means notifications are off: ApplySettings stores
		/// !notifications and CreateResult reports !Checked. So the warning popup appears only when
		/// the user switches notifications off.
		/// </summary>
		private async void NotificationBtnOnClicked()
		{
			try
			{
				if(_notificationBtn.Checked)
				{
					var popup = await _screenFactory.GetGenericPopup();
					popup.WithTitle("NOTIFICATIONS ARE OFF")
						.WithText("To get messages from us,", "please change your settings")
						.WithButtons("OK");
					await _viewContextFactory.GetViewContextV3(this).ShowModalPopupV3Async<bool>(popup, CancellationToken.None);
				}
			}
			catch (OperationCanceledException) { }
		}

		/// <summary>
		/// The parameterless close still returns the current toggle values, tagged as result type
		/// Close.
		/// </summary>
		public override void Close()
		{
			var result = CreateResult(SettingsPopupResultType.Close);
			Close(result);
		}

		private void SignOutButtonOnClicked()
		{
			var result = CreateResult(SettingsPopupResultType.Logout);
			Close(result);
		}


		private void ConnectBtnOnClicked()
		{
			var result = CreateResult(SettingsPopupResultType.ConnectToFacebook);
			Close(result);
		}

		private void ConnectToOneBtnOnClicked()
		{
			var result = CreateResult(SettingsPopupResultType.ConnectToOne);
			Close(result);
		}

		/// <summary>
		/// Example: notification box checked and keep-screen box unchecked gives NotificationsOn
		/// false and ScreenLock false.
		/// </summary>
		private SettingsPopupResult CreateResult(SettingsPopupResultType type)
		{
			return new SettingsPopupResult(type, !_notificationBtn.Checked, _keepScreenActiveBtn.Checked);
		}

		/// <summary>
		/// Writes to nodes resolved in InitializeComponents, so it must run after initialization.
		/// Any exception from elleZoBonusAmountFunc faults the returned task.
		/// </summary>
		public async Task ApplySettings(bool notifications, AuthenticationState authenticationState,
			IList<CredentialType> activeCredentialTypes, Func<Task<long>> elleZoBonusAmountFunc, long userDbId,
			JackpotTickerSettings jackpotSettings, bool screenLock, bool showKeepScreenActive, bool elleZoEnabled)
		{
			// The checkbox is inverted relative to the flag, which is undone again in
			// CreateResult.
			_notificationBtn.Checked = !notifications;
			_keepScreenActiveBtn.Checked = screenLock;
			_userDbId = userDbId;
			// An id of 0 or less leaves IdText as authored, but the value is still stored and is
			// what the copy button copies.
			if (userDbId > 0)
			{
				_idText.TextRenderer.Text = "My ID: " + userDbId;
			}
			// True only when at least one credential type exists and none is NonTransactionable.
			// An empty list gives false, and so does [Facebook, NonTransactionable].
			bool isOneEnabled = activeCredentialTypes.Any() && !activeCredentialTypes.Contains(CredentialType.NonTransactionable);
			switch (authenticationState)
			{
				// From SA, Facebook is offered, and One is offered as well only when elleZoEnabled
				// is set.
				case AuthenticationState.SA:
					{
						var action = elleZoEnabled ? (Action)ConnectType_FromSAToFacebookAndOne : ConnectType_FromSaToFacebook;
						action();
						break;
					}
				// From Facebook, One is offered when both flags hold. Otherwise NonTransactionable
				// credentials select the combined sign-out layout, and anything else selects
				// Facebook-only sign-out.
				case AuthenticationState.Facebook:
					if (elleZoEnabled && isOneEnabled)
						ConnectType_FromFacebookToOne();
					else if (activeCredentialTypes.Contains(CredentialType.NonTransactionable))
						ConnectType_SignOutOneFacebook();
					else
						ConnectType_SignOutFacebook();
					break;
				// From One, any non-empty list without Facebook offers Facebook. A list containing
				// Facebook shows the combined sign-out. Only an empty list reaches SignOutOne. Any
				// other authentication state sends no ConnectType event.
				case AuthenticationState.One:
					if (activeCredentialTypes.Any() && !activeCredentialTypes.Contains(CredentialType.Facebook))
						ConnectType_FromOneToFacebook();
					else if (activeCredentialTypes.Contains(CredentialType.Facebook))
						ConnectType_SignOutOneFacebook();
					else
						ConnectType_SignOutOne();
					break;
			}

			// This step only hides; a true flag leaves the container in whatever state it already
			// has.
			if (!showKeepScreenActive)
				KeepScreenContainer_Hide();

			// Because && short-circuits, the bonus function is awaited only when canShowOneBonus
			// holds. Example: elleZoEnabled, state Facebook, credentials [Facebook] gives
			// isOneEnabled true. A returned 2500 is then written with ToCommaSeparatedString,
			// while a returned 0 hides the coins.
			bool canShowOneBonus = elleZoEnabled && authenticationState != AuthenticationState.One && isOneEnabled;
			long bonusAmount = 0;
			if (canShowOneBonus && (bonusAmount = await elleZoBonusAmountFunc()) != 0)
				_countCoins.TextRenderer.Text = bonusAmount.ToCommaSeparatedString();
			else
				CoinsState_CoinsHide();
		}


		/// <summary>
		/// Event names understood by the node state machines; the helper methods below send the
		/// same strings as literals.
		/// </summary>
		public static class States
		{
			public const string Show = "show";
			public const string Hide = "hide";
			public const string Up = "up";
			public const string Default = "default";
			public const string FromSAToFacebookAndOne = "fromSAToFacebookAndOne";
			public const string FromOneToFacebook = "fromOneToFacebook";
			public const string FromFacebookToOne = "fromFacebookToOne";
			public const string SignOutOneFacebook = "signOutOneFacebook";
			public const string SignOutFacebook = "signOutFacebook";
			public const string SignOutOne = "signOutOne";
			public const string FromSaToFacebook = "fromSaToFacebook";
			public const string CoinsShow = "CoinsShow";
			public const string CoinsHide = "CoinsHide";
		}

		/// <summary>
		/// Each helper sends one event to one node's state machine; the visible effect depends on
		/// the states authored in the scene.
		/// </summary>
		public void FreeUpStorage_Show()
		{
			_freeUpStorage.StateMachine.SendEvent("show");
		}

		public void FreeUpStorage_Hide()
		{
			_freeUpStorage.StateMachine.SendEvent("hide");
		}

		public void InfoBtn_Up()
		{
			_infoBtn.StateMachine.SendEvent("up");
		}

		/// <summary>
		/// The ConnectType helpers are alternatives; ApplySettings sends at most one of them per
		/// call.
		/// </summary>
		public void ConnectType_Default()
		{
			_connectType.StateMachine.SendEvent("default");
		}
		public void ConnectType_FromSAToFacebookAndOne()
		{
			_connectType.StateMachine.SendEvent("fromSAToFacebookAndOne");
		}
		public void ConnectType_FromOneToFacebook()
		{
			_connectType.StateMachine.SendEvent("fromOneToFacebook");
		}
		public void ConnectType_FromFacebookToOne()
		{
			_connectType.StateMachine.SendEvent("fromFacebookToOne");
		}
		public void ConnectType_SignOutOneFacebook()
		{
			_connectType.StateMachine.SendEvent("signOutOneFacebook");
		}
		public void ConnectType_SignOutFacebook()
		{
			_connectType.StateMachine.SendEvent("signOutFacebook");
		}
		public void ConnectType_SignOutOne()
		{
			_connectType.StateMachine.SendEvent("signOutOne");
		}
		public void ConnectType_FromSaToFacebook()
		{
			_connectType.StateMachine.SendEvent("fromSaToFacebook");
		}

		public void CoinsState_CoinsShow()
		{
			_coinsState.StateMachine.SendEvent("CoinsShow");
		}

		/// <summary>
		/// ApplySettings calls this when no bonus can be shown or the amount is 0.
		/// </summary>
		public void CoinsState_CoinsHide()
		{
			_coinsState.StateMachine.SendEvent("CoinsHide");
		}

		public void FacebookConnectButton_Up()
		{
			_facebookConnectButton.StateMachine.SendEvent("up");
		}

		public void ElleZoButton_Up()
		{
			_elleZoButton.StateMachine.SendEvent("up");
		}

		public void SignOutBtn_Up()
		{
			_signOutBtn.StateMachine.SendEvent("up");
		}

		public void KeepScreenContainer_Show()
		{
			_keepScreenContainer.StateMachine.SendEvent("show");
		}

		/// <summary>
		/// ApplySettings calls this when showKeepScreenActive is false.
		/// </summary>
		public void KeepScreenContainer_Hide()
		{
			_keepScreenContainer.StateMachine.SendEvent("hide");
		}

		public void KeepScreenActiveBtn_Up()
		{
			_keepScreenActiveBtn.StateMachine.SendEvent("up");
		}

		public void NotificationBtn_Up()
		{
			_notificationBtn.StateMachine.SendEvent("up");
		}

		public void CopyToClipboardBtn_Up()
		{
			_copyToClipboardBtn.StateMachine.SendEvent("up");
		}

		public void CloseBtn_Up()
		{
			_closeBtn.StateMachine.SendEvent("up");
		}

		/// <summary>
		/// Lookups go parent-first: Settings, then its sections, then nodes inside those sections,
		/// so each FindById runs on a node already resolved. base.InitializeComponents runs last.
		/// </summary>
		protected override void InitializeComponents()
		{
			_settings = _sceneObject.FindById<ControlNode>("Settings");
			_freeUpStorage = _settings.FindById<ControlNode>("FreeUpStorage");
			_connectType = _settings.FindById<ControlNode>("ConnectType");
			_idText = _settings.FindById<BitmapTextNode>("IdText");
			_notificationText = _settings.FindById<BitmapTextNode>("NotificationText");
			_keepScreenContainer = _settings.FindById<ControlNode>("KeepScreenContainer");
			_notificationBtn = _settings.FindById<CheckBoxNode>("NotificationBtn");
			_copyToClipboardBtn = _settings.FindById<ButtonNode>("CopyToClipboardBtn");
			_closeBtn = _settings.FindById<ButtonNode>("CloseBtn");
			_popup_bounds = _settings.FindById<ControlNode>("popup_bounds");
			_freeUpStorageText = _freeUpStorage.FindById<BitmapTextNode>("FreeUpStorageText");
			_infoBtn = _freeUpStorage.FindById<ButtonNode>("InfoBtn");
			_coinsState = _connectType.FindById<ControlNode>("CoinsState");
			_loginText = _connectType.FindById<BitmapTextNode>("LoginText");
			_facebookConnectButton = _connectType.FindById<ButtonNode>("facebookConnectButton");
			_elleZoButton = _connectType.FindById<ButtonNode>("elleZoButton");
			_signOutBtn = _connectType.FindById<ButtonNode>("SignOutBtn");
			_keepScreenActiveText = _keepScreenContainer.FindById<BitmapTextNode>("KeepScreenActiveText");
			_keepScreenActiveBtn = _keepScreenContainer.FindById<CheckBoxNode>("KeepScreenActiveBtn");
			_copyBtnName = _copyToClipboardBtn.FindById<BitmapTextNode>("CopyBtnName");
			// FindAllById keeps every matching BtnName0 text under the checkbox.
			_notificationBtnBtnName0 = _notificationBtn.FindAllById<BitmapTextNode>("BtnName0");
			_countCoins = _coinsState.FindById<BitmapTextNode>("CountCoins");
			_infoBtnBtnName = _infoBtn.FindById<BitmapTextNode>("BtnName");
			_signOutBtnBtnName = _signOutBtn.FindById<BitmapTextNode>("BtnName");
			_keepScreenActiveBtnBtnName0 = _keepScreenActiveBtn.FindAllById<BitmapTextNode>("BtnName0");
			base.InitializeComponents();
		}
	}

	/// <summary>
	/// Immutable outcome of the popup. NotificationsOn is already converted back from the inverted
	/// checkbox, and ScreenLock is the keep-screen-active checkbox as shown.
	/// </summary>
	public class SettingsPopupResult
	{
		public SettingsPopupResult(SettingsPopupResultType resultType, bool notificationsOn, bool screenLock)
		{
			NotificationsOn = notificationsOn;
			ResultType = resultType;
			ScreenLock = screenLock;
		}

		public bool NotificationsOn { get; }
		public bool ScreenLock { get; }
		public SettingsPopupResultType ResultType { get; }
	}

	/// <summary>
	/// Immutable pairing of an enabled flag with a callback that takes a bool.
	/// </summary>
	public struct JackpotTickerSettings
	{
		public JackpotTickerSettings(Action<bool> enabledChanged, bool enabled)
		{
			EnabledChanged = enabledChanged;
			Enabled = enabled;
		}

		public Action<bool> EnabledChanged { get; }
		public bool Enabled { get; }
	}
}
