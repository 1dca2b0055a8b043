/*
 * Fades in only up to the level given at construction; every fade-out goes to 0. Animated fades
 * start from the action's current value, so reversing partway continues from the current level.
 * The instant variants set the end value and then end the action.
 */
using Evtero.Components.Fade;

namespace Evtero.Ext.Scene.Behaviors
{
	public class PartialInterpolateFadeBehaviour: InterpolateFadeBehaviour
   {
      private readonly float _fade;

      public PartialInterpolateFadeBehaviour(float fade)
      {
         _fade = fade;
         Action.EndValue = _fade;
      }

      protected override void OnAnimateFadeIn()
      {
         Action.StartValue = Action.Value;
         Action.EndValue = _fade;
         Action.Begin();
         return;
      }

      protected override void OnFadeIn()
      {
         Action.EndValue = _fade;
         Action.End();
         return;
      }

      protected override void OnAnimateFadeOut()
      {
         Action.StartValue = Action.Value;
         Action.EndValue = 0;
         Action.Begin();
         return;
      }

      protected override void OnFadeOut()
      {
         Action.EndValue = 0;
         Action.End();
      }
   }
}
