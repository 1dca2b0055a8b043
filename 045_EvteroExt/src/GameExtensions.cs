/*
 * Extension methods on Game that read the default projection planes and viewport, schedule actions
 * to run on frame pulses or on the next frame, and set Active on every direct child component.
 */
namespace Evtero.Ext
{
    using Evtero.Components;
    using Evtero.Graphics;
    using System;

    public static class GameExtensions
    {
        public static RectangleF GetCurrentProjection(this Game game)
        {
            return game.RenderSupport.DefaultProjectionState.Description.Planes;
        }

        public static ViewPort GetCurrentViewPort(this Game game)
        {
            return game.RenderSupport.DefaultRasterizerContext.ViewPort;
        }

        public static void ExecuteOnFramePulse(this Game game, Action action)
        {
            // Wraps the action in a FramePulseAction. Nothing here removes it, so it runs on every
            // pulse PulserPass delivers, unlike ExecuteOnNextFrame.
            game.PulserPass.Add(new FramePulseAction(action));
        }

        public static void ExecuteOnNextFrame(this Game game, Action action)
        {
            game.NextFrameActionPass.Add(action);
        }

        public static void SetActive(this Game game, bool active)
        {
            // Only the game's direct Children are touched. Nested components keep their own Active
            // value.
            foreach (GameComponent component in game.Children)
            {
                component.Active = active;
            }
        }
    }
}
