using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.Challenges
{
    /// <summary>
    /// The plain popup of a completed challenge (the Liberty chase takes it as it is; the other
    /// chases' complete popups are it in their own scenes): the challenge's name in the title, the
    /// reward counted up and the large badge, as ChallengeCompletedPopupBase fills them. The CTA
    /// and cross buttons close it.
    /// </summary>
    [SceneResource("Challenges/ChallengeComplete/sceneChallengeComplete.object")]
    public class ChallengeCompletePopup : ChallengeCompletedPopupBase
    {
        protected ContainerNode _popup;
        protected BitmapTextNode _textComplete;
        protected BitmapTextNode _rewardText;
        protected ContainerNode _badge;
        protected ButtonNode _ctaBtn;
        protected ButtonNode _xBtn;

        public ChallengeCompletePopup(ContainerNode root) : base(root)
        {
        }

        protected override BitmapTextNode TextComplete => _textComplete;

        protected override BitmapTextNode RewardText => _rewardText;

        protected override ContainerNode Badge => _badge;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            _ctaBtn.Clicked += Close;
            _xBtn.Clicked += Close;
        }

        public void CtaBtn_Up()
        {
            _ctaBtn.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            _popup = _sceneObject.FindById<ContainerNode>("popup");
            _textComplete = _popup.FindById<BitmapTextNode>("textComplete");
            _rewardText = _popup.FindById<BitmapTextNode>("rewardText");
            _badge = _popup.FindById<ContainerNode>("badge");
            _ctaBtn = _popup.FindById<ButtonNode>("ctaBtn");
            _xBtn = _popup.FindById<ButtonNode>("xBtn");
            base.InitializeComponents();
        }

        public static class States
        {
            public const string Up = "up";
        }
    }
}
