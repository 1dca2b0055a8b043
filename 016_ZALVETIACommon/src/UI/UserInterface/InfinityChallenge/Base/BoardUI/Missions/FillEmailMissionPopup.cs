/*
 * Shows a mission popup that asks the player for an email address. The email field starts in a
 * hint state in which its text counts as empty. The first touch-up on the field or address label
 * clears the text and sends the EmailAddress_Text event, after which the typed text is used. The
 * submit button stays disabled until the field holds text. A click reports an empty string while
 * the hint is still shown, otherwise the typed address.
 */
using System;
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Mission;
using Evtero;
using Evtero.Events;
using Evtero.Input;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.Missions
{
    public class FillEmailMissionPopup : InfinityChallengeMissionPopup, IFillEmailPopup
    {
        public Vector2D Position
        {
            get { return _card.TransformModel.Position; }
            set { _card.TransformModel.Position = value; }
        }

        /// <summary>
        /// True until the first write through EmailLabel. While true, the field's current text is
        /// treated as empty both for submit and for reading.
        /// </summary>
        private bool _isEmailHintShown = true;

        public event Action EmailTextChanged;
        public event Action<string> SaveButtonClicked;
        
        public FillEmailMissionPopup(ContainerNode node, IChallengesImageManager imageManager)
            : base(node, imageManager)
        {
        }

        public override void InitializeData(Slots.Common.API.Model.InfinityChallenge.MissionInfo missionInfo,
            int skipMissionCardsCount, bool showTooltip = false)
        {
            base.InitializeData(missionInfo, skipMissionCardsCount, showTooltip);

            // Switches the content to the email layout after the base has filled in the mission
            // data.
            Content_Email();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Submit starts disabled. The TextChanged handler below is what enables it.
            SubmitBtn_Dis();
            _submitBtn.Clicked += () =>
            {
                SaveButtonClicked?.Invoke(_isEmailHintShown ? string.Empty : _emailTextfield.TextLineRenderer.Text);
            };

            _emailAddress.TouchEvent += OnEmailTouch;
            _emailTextfield.TouchEvent += OnEmailTouch;
            // On each text change, empty text disables submit and any other text enables it. Then
            // EmailTextChanged is raised.
            _emailTextfield.TextLineRenderer.TextChanged +=
                (txt) => {
                    (string.IsNullOrEmpty(txt) ? (Action) SubmitBtn_Dis : SubmitBtn_Up).Invoke();
                    EmailTextChanged?.Invoke();
                };
            _emailTextfield.SoftInputType = SoftInputType.Email;
            // The field accepts up to 255 characters and asks for an email keyboard.
            _emailTextfield.TextLineRenderer.MaxLength = 255;
        }

        private void OnEmailTouch(WidgetNode sender, AbstractTouchEvent touchEvent)
        {
            // Only touch-up events count, so a press that has not been released does not clear the
            // hint.
            if ((touchEvent is UpEvent) == false)
                return;

            if (_isEmailHintShown)
            {
                EmailLabel = string.Empty;
            }
        }

        private string EmailLabel
        {
            get
            {
                return _isEmailHintShown ? string.Empty : _emailTextfield.TextLineRenderer.Text;
            }

            // Writes the text, and on the first write also drops the hint flag and sends the
            // EmailAddress_Text event once. Later writes only change the text.
            set
            {
                _emailTextfield.TextLineRenderer.Text = value;

                if (_isEmailHintShown)
                {
                    _isEmailHintShown = false;
                    EmailAddress_Text();
                }
            }
        }
    }
}
