/*
 * Check box variant of the stacked button: a StackedLayout mirrors the box's GetState value, and
 * each switch of the shown child replaces the running action with one from that child's Actions.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Scene.V2;

namespace Evtero.Scene.V1.Widgets
{
    public class StackedCheckBox : CheckBox, IStacked
    {
        private readonly StackedLayout layout;
        private readonly ActionActivator activator;

        public StackedCheckBox(Game game, IContentManager contentManager) : base(game, contentManager)
        {
            layout = new StackedLayout(this);
            layout.CurrentComponentChanged += OnCurrentComponentChange;
            activator = new ActionActivator(game.FramePulse);
            // Both handlers recompute the whole state, so enabling and toggling are treated alike.
            EnabledChanged += (sender, e) => { UpdateState(); };
            StateChanged += (sender, e) => { UpdateState(); };
        }

        public StackedLayout Layout
        {
            get { return layout; }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            layout.CurrentState = this.GetState();
        }

        protected void UpdateState()
        {
            layout.CurrentState = this.GetState();
        }

        protected void OnCurrentComponentChange(GameComponent component, string actionId)
        {
            // Stopping first means a switch to a state with no child ends the old action and
            // starts nothing.
            activator.Stop();
            SceneObject Widget = component as SceneObject;
            if (Widget != null)
            {
                AbstractAction action = null;
                // An explicit action id from the layout wins; otherwise the action is looked up
                // under the child's Id.
                if (string.IsNullOrEmpty(actionId))
                {
                    Widget.Actions.TryGetValue(component.Id, out action);
                }
                else
                {
                    Widget.Actions.TryGetValue(actionId, out action);
                }
                activator.Action = action;
                activator.Start();
            }
        }
    }
}
