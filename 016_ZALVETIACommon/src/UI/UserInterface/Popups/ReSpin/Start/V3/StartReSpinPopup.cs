/*
 * Builds the respin start popup. Init picks a scene state from the respin counts, writes the
 * current count into the text node if there is one, and sends that state's id to the scene state
 * machine. When the count has reached the maximum, the popup waits for the start widget: a button
 * click, a touch-up, or, with no widget, the end of the state's entry. Widget input may first play
 * a "hide" state before closing. Otherwise the popup closes by itself when the "last_respin" state
 * finishes entering.
 */
using System;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Events;
using Evtero.Ext.Utils;
using Evtero.Scene.V3.Widgets;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Scene.Resources.Slot;
using Slots.Common.Utils;


namespace ZALVETIA.Common.UI.UserInterface.Popups.ReSpin.Start.V3
{
    [SlotResource("slot/popups/start_respins/scene.object")]
    public class StartReSpinPopup : PopupV3Layout<Unit>, IStartReSpinPopup
    {
        private AbstractTextRendererNode _reSpinText;
        private WidgetNode _startReSpinBtn;

        public event Action Show = () => { };

        public StartReSpinPopup(ContainerNode node) : base(node)
        {
        }

        protected override void InitializeComponents()
        {
            _reSpinText = _sceneObject.FindById<AbstractTextRendererNode>("respin_text");
            _startReSpinBtn = _sceneObject.FindById<WidgetNode>("start_button");
        }

        /// <summary>
        /// Relies on the nodes looked up in InitializeComponents. For example, max 3 with current 3
        /// takes the "respins" path and waits for input, while max 3 with current 2 plays
        /// "last_respin" and closes on its own.
        /// </summary>
        public void Init(int maxReSpinAmount, long currentReSpins)
        {
            AbstractState state;
            if (currentReSpins >= maxReSpinAmount) // Start only by button
            {
                state = _sceneObject.GetStateMachine().FindStateById<AbstractState>("respins");
                //ignore because of reset state ( TouchUp for anything except ButtonSceneObject)
                switch (_startReSpinBtn)
                {
                    case ButtonNode button:
                        button.Clicked += () => { DoCloseThroughHide(false); };
                        break;
                    // With no start widget there is nothing to press, so the popup closes when the
                    // "respins" state finishes entering.
                    case null:
                        state.EnterAction.Done += Close;
                        break;
                    default:
                        // Any other widget closes only on the touch-up phase, and other touch
                        // events are filtered out.
                        _startReSpinBtn.TouchEvent += (o, e) =>
                        {
                            e.FilterEvent<UpEvent>(() => { DoCloseThroughHide(false); });
                        };
                        break;
                }
            }
            else
            {
                state = _sceneObject.GetStateMachine().FindStateById<AbstractState>("last_respin");
                state.EnterAction.Done += Close;
            }

            // The text shows the current respin count as given, not the number remaining.
            var text = currentReSpins.ToString();

            if (_reSpinText != null)
            {
                _reSpinText.TextRenderer.Text = text;
            }

            _sceneObject.GetStateMachine().SendEvent(new ParamEvent<string>(state.Id));
        }

        /// <summary>
        /// Plays the "hide" state when the scene defines one and closes once its entry finishes.
        /// Without that state it closes at once.
        /// </summary>
        private void DoCloseThroughHide(bool result)
        {
            var hideState = _sceneObject.GetStateMachine().FindStateById<AbstractState>("hide");
            if (hideState != null)
            {
                hideState.EnterAction.Done += Close;
                _sceneObject.GetStateMachine().SendEvent(new ParamEvent<string>(hideState.Id));
            }
            else
            {
                Close();
            }
        }
    }
}
