/*
 * Runs the about popup: it finds its scene nodes by id, wires four link buttons to the sound
 * manager and to click handlers, and lets the caller fill the version text, the site link and the
 * Dralevo look through chained With methods. The customer support button calls the support
 * manager. The terms, privacy and site links read a URL from DynamicConfig at click time and open
 * it through IBrowser. OnInitialize and the With methods use node fields that only
 * InitializeComponents assigns, so those lookups must run first. Dispose releases the same four
 * buttons from the sound manager that OnInitialize subscribed.
 */
using ZALVETIA.Common.Model.CustomerSupport;
using Evtero;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.Config;
using Slots.Common.Machines;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.Popups
{
	[SceneResource("Popups/About@.object", SceneAspect.AspectRatio16_9)]
	public class AboutPopup : SpecialSupportPopup<Unit>
	{
		private readonly IBrowser _browser;

	    private readonly ICustomerSupportManager _customerSupport;
	    private readonly DynamicConfig _config;
		private readonly SoundManager _soundManager;

		/// <summary>
		/// Event names passed unchanged to StateMachine.SendEvent. Each public Node_State method
		/// below pairs one of them with one node.
		/// </summary>
		public static class States
		{
			public const string Default = "default";
			public const string DralevoOn = "dralevo_on";
			public const string NoSoundHover = "noSoundHover";
			public const string YesSoundHover = "yesSoundHover";
			public const string Up = "up";
		}

		protected ControlNode _about;
		protected ButtonNode _closeBtn;
		protected ButtonNode _customerSupportBtn;
		protected ButtonNode _termsOfServiceBtn;
		protected ButtonNode _privacyPolicyBtn;
		protected ButtonNode _draleVoBtn;
		protected ControlNode _versionObj;
		protected BitmapTextNode _str0Text;
		protected BitmapTextNode _str2Text;
		protected ButtonNode _logButton;
		protected ButtonNode _linkButton;
		protected ControlNode _popup_bounds;
		protected BitmapTextNode _versionText;
		protected BitmapTextNode _str1Text;
		protected BitmapTextNode _customerSupportBtnBtnName;
		protected BitmapTextNode _termsOfServiceBtnBtnName;
		protected BitmapTextNode _privacyPolicyBtnBtnName;
		protected BitmapTextNode _draleVoBtnBtnName;

		/// <summary>
		/// The services are only stored here. The node and log sender go to the base popup, and no
		/// scene node is touched until InitializeComponents.
		/// </summary>
		public AboutPopup(
			ContainerNode node,
			DynamicConfig config,
			IBrowser browser,
            ICustomerSupportManager customerSupport,
			SoundManager soundManager,
			ILogSenderWithPopup logSender) : base(node, logSender)
		{
			_config = config;
			_browser = browser;
		    _customerSupport = customerSupport;
			_soundManager = soundManager;
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();

		    // The close, log and link buttons are not in this list. A button added here must also
		    // be added to the Unsubscribe call in Dispose, or it stays subscribed after disposal.
		    _soundManager.Subscribe(_customerSupportBtn, _privacyPolicyBtn, _termsOfServiceBtn, _draleVoBtn);

			_draleVoBtn.Clicked += DralevoBtnOnClicked;
		    _customerSupportBtn.Clicked += CustomerSupportBtnOnClicked;
		    _privacyPolicyBtn.Clicked += PrivacyPolicyOnClicked;
		    _termsOfServiceBtn.Clicked += ServiceOfServiceBtnOnClicked;
		}

		/// <summary>
		/// Attaches the base class's send-log handler to this popup's own log button.
		/// </summary>
		protected override void SubscribeOnSendLogItemClick()
		{
			_logButton.Clicked += OnSendLogItemClick;
		}

		private void DralevoBtnOnClicked()
		{
			_browser.BrowseUri("https://www.rewards.example/rules");
		}

		/// <summary>
		/// Returns this so it can be chained with WithDralevo. Each call adds one more Clicked
		/// handler to the link button.
		/// </summary>
		public AboutPopup WithOptions(string version)
		{
			_versionText.TextRenderer.Text = "Version " + version;
			_str1Text.TextRenderer.Text = _config.GetValue<string>(@"about:website_name");
			// Must follow the text assignment, because the touch area is sized from the rendered
			// size of the new site name. It starts at 0,0 with the text's width and height, so
			// only the text's own box responds.
			_linkButton.TouchableArea = new Rectangle(0, 0, _str1Text.TextRenderer.Size.Width, _str1Text.TextRenderer.Size.Height);
			_linkButton.Clicked += SiteLinkOnTouch;
			return this;
		}

		/// <summary>
		/// A true argument sends dralevo_on to the About node and a false one sends default.
		/// Neither branch touches the Dralevo button's own click handler.
		/// </summary>
		public AboutPopup WithDralevo(bool enabled)
		{
			if (enabled)
			{
				About_DralevoOn();
			}
			else
			{
				About_Default();
			}

			return this;
		}

		private void SiteLinkOnTouch()
		{
			// The key is read on every click rather than cached, so a config value that changes
			// while the popup is open is used on the next click.
			var url = _config.GetValue<string>(@"about:website_url");
			_browser.BrowseUri(url);
		}

		private void ServiceOfServiceBtnOnClicked()
		{
			var url = _config.GetValue<string>(@"about:terms_url");
			_browser.BrowseUri(url);
		}

		private void PrivacyPolicyOnClicked()
		{
			var url = _config.GetValue<string>(@"about:privacy_policy_url");
			_browser.BrowseUri(url);
		}

		private void CustomerSupportBtnOnClicked()
		{
		    _customerSupport.OpenCustomerSupport();
        }
        
		/// <summary>
		/// The sound manager is released only on an explicit dispose (disposing true). Base
		/// disposal runs afterwards in both cases.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_soundManager.Unsubscribe(_customerSupportBtn, _privacyPolicyBtn, _termsOfServiceBtn, _draleVoBtn);
			}

			base.Dispose(disposing);
		}

		public void About_Default()
		{
			_about.StateMachine.SendEvent(States.Default);
		}

		public void About_DralevoOn()
		{
			_about.StateMachine.SendEvent(States.DralevoOn);
		}

		public void CloseBtn_NoSoundHover()
		{
			_closeBtn.StateMachine.SendEvent(States.NoSoundHover);
		}

		public void CloseBtn_YesSoundHover()
		{
			_closeBtn.StateMachine.SendEvent(States.YesSoundHover);
		}

		public void CloseBtn_Up()
		{
			_closeBtn.StateMachine.SendEvent(States.Up);
		}

		public void CustomerSupportBtn_NoSoundHover()
		{
			_customerSupportBtn.StateMachine.SendEvent(States.NoSoundHover);
		}

		public void CustomerSupportBtn_YesSoundHover()
		{
			_customerSupportBtn.StateMachine.SendEvent(States.YesSoundHover);
		}

		public void CustomerSupportBtn_Up()
		{
			_customerSupportBtn.StateMachine.SendEvent(States.Up);
		}

		public void TermsOfServiceBtn_NoSoundHover()
		{
			_termsOfServiceBtn.StateMachine.SendEvent(States.NoSoundHover);
		}

		public void TermsOfServiceBtn_YesSoundHover()
		{
			_termsOfServiceBtn.StateMachine.SendEvent(States.YesSoundHover);
		}

		public void TermsOfServiceBtn_Up()
		{
			_termsOfServiceBtn.StateMachine.SendEvent(States.Up);
		}

		public void PrivacyPolicyBtn_NoSoundHover()
		{
			_privacyPolicyBtn.StateMachine.SendEvent(States.NoSoundHover);
		}

		public void PrivacyPolicyBtn_YesSoundHover()
		{
			_privacyPolicyBtn.StateMachine.SendEvent(States.YesSoundHover);
		}

		public void PrivacyPolicyBtn_Up()
		{
			_privacyPolicyBtn.StateMachine.SendEvent(States.Up);
		}

		public void DRALEVOBtn_NoSoundHover()
		{
			_draleVoBtn.StateMachine.SendEvent(States.NoSoundHover);
		}

		public void DRALEVOBtn_YesSoundHover()
		{
			_draleVoBtn.StateMachine.SendEvent(States.YesSoundHover);
		}

		public void DRALEVOBtn_Up()
		{
			_draleVoBtn.StateMachine.SendEvent(States.Up);
		}

		public void LogButton_Up()
		{
			_logButton.StateMachine.SendEvent(States.Up);
		}
		
		public void LinkButton_Up()
		{
			_linkButton.StateMachine.SendEvent(States.Up);
		}

		/// <summary>
		/// Nested lookups depend on their parent being found first: VersionText lives under
		/// VersionObj, Str1Text under LinkButton, and each BtnName under its own button. The base
		/// call comes last, after every field is set.
		/// </summary>
		protected override void InitializeComponents()
		{
			_about = _sceneObject.FindById<ControlNode>("About");
			_closeBtn = _about.FindById<ButtonNode>("CloseBtn");
			_customerSupportBtn = _about.FindById<ButtonNode>("CustomerSupportBtn");
			_termsOfServiceBtn = _about.FindById<ButtonNode>("TermsOfServiceBtn");
			_privacyPolicyBtn = _about.FindById<ButtonNode>("PrivacyPolicyBtn");
			_draleVoBtn = _about.FindById<ButtonNode>("DRALEVOBtn");
			_versionObj = _about.FindById<ControlNode>("VersionObj");
			_str0Text = _about.FindById<BitmapTextNode>("Str0Text");
			_str2Text = _about.FindById<BitmapTextNode>("Str2Text");
			_logButton = _about.FindById<ButtonNode>("logButton");
			_linkButton = _about.FindById<ButtonNode>("LinkButton");
			_popup_bounds = _about.FindById<ControlNode>("popup_bounds");
			_versionText = _versionObj.FindById<BitmapTextNode>("VersionText");
			_str1Text = _linkButton.FindById<BitmapTextNode>("Str1Text");
			_customerSupportBtnBtnName = _customerSupportBtn.FindById<BitmapTextNode>("BtnName");
			_termsOfServiceBtnBtnName = _termsOfServiceBtn.FindById<BitmapTextNode>("BtnName");
			_privacyPolicyBtnBtnName = _privacyPolicyBtn.FindById<BitmapTextNode>("BtnName");
			_draleVoBtnBtnName = _draleVoBtn.FindById<BitmapTextNode>("BtnName");
			base.InitializeComponents();
		}
	}
}
