/*
 * Gates a container node's events and drawing on a pluggable fade behaviour. Each update runs the
 * base update first and then advances the behaviour. The behaviour's status goes to the event
 * filter, which can swallow an event before it reaches the base. At draw time its status and
 * progress go to the renderer. Any of the three collaborators may be null, and then filtering or
 * fade rendering is skipped.
 */
using System;

using Evtero.Graphics;
using Evtero.Models;

using Evtero.Components;
using Evtero.Components.Fade;
using Evtero.Renderers;
using Evtero.Events.Filters;
using Evtero.Events;

namespace Evtero.Scene.V3
{
    public class FadeNode : ContainerNode
    {
        /// <summary>
        /// Fade Behaviour
        /// </summary>
        public AbstractFadeBehaviour FadeBehaviour;

        /// <summary>
        /// Event Filter
        /// </summary>
        public IFadeEventFilter FadeEventFilter;

        /// <summary>
        /// Renderer
        /// </summary>
        public IFadeRenderer FadeRenderer;

        public FadeNode(Game game)
            : base(game, 0)
        {
            
        }
        
        /// <summary>
        /// An event is dropped only when filter and behaviour are both set and the filter returns
        /// true. Otherwise it passes to the base unchanged.
        /// </summary>
        public override void SendEvent(Event e)
        {
            if (FadeEventFilter != null && FadeBehaviour != null && FadeEventFilter.FilterEvent(this, e, FadeBehaviour.State.Status))
                return;

            base.SendEvent(e);
        }

        public override void ProcessEvent(Event e)
        {
            // Applies the same filter check as SendEvent, so both entry points drop the same
            // events.
            if (FadeEventFilter != null && FadeBehaviour != null && FadeEventFilter.FilterEvent(this, e, FadeBehaviour.State.Status))
                return;

            base.ProcessEvent(e);
        }

        public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
        {
            // Continue the parent flow
            base.Update(time, transformModel, customModels);
            
            if (FadeBehaviour != null)
            {
                // Update the Fade Behaviour
                FadeBehaviour.Update(time);
            }
        }

        /// <summary>
        /// This override never calls base.Draw, so the fade renderer is the only drawing done here.
        /// With no renderer or behaviour, nothing is drawn.
        /// </summary>
        public override void Draw(RenderContext renderContext)
        {
            if (FadeRenderer != null && FadeBehaviour != null)
            {
                // Passes the world position, origin, transform and color by reference, together
                // with the behaviour's current status and progress value.
                FadeRenderer.Render(
                    renderContext,
                    ref TransformModel.WorldTransform.Position,
                    ref TransformModel.WorldTransform.Origin,
                    ref TransformModel.WorldTransform.Transform,
                    ref TransformModel.WorldColor,
                    FadeBehaviour.State.Status,
                    FadeBehaviour.Progress.Value);
            }
        }
    }
}
