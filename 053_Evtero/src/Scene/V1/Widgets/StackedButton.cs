/*
 * Button that shows one child per state through a StackedLayout and runs an action on whichever
 * child becomes current. Enable and state changes recompute GetState and push it into the layout.
 * The layout then switches visibility and raises CurrentComponentChanged, and the handler stops
 * the running action and starts the new child's.
 */
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Content;
using Evtero.Scene.V2;
using System;

namespace Evtero.Scene.V1.Widgets
{
    public class StackedButton : Button, IStacked
    {
        private readonly StackedLayout layout;
        private readonly ActionActivator activator;

        public StackedButton(Game game, IContentManager contentManager) : base(game, contentManager)
        {
            layout = new StackedLayout(this);
            layout.CurrentComponentChanged += OnCurrentComponentChange;
            activator = new ActionActivator(game.FramePulse);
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
            // Pushed after base initialization because the layout applies a state only once the
            // owner is initialized.
            layout.CurrentState = this.GetState();
        }

        protected void UpdateState()
        {
            layout.CurrentState = this.GetState();
        }

        protected void OnCurrentComponentChange(GameComponent component, string actionId)
        {
            activator.Stop();
            SceneObject Widget = component as SceneObject;
            if (Widget != null)
            {
                AbstractAction action = null;
                if (string.IsNullOrEmpty(actionId))
                {
                    // With no action id for the state, the child's own Id is the key; a missing
                    // entry leaves null on the activator before Start.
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
