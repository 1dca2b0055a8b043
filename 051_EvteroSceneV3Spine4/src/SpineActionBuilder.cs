/*
 * Turns Spine animation action resources into runtime actions. RegisterBuilder stores two build
 * functions in ActionBuilder.BuildFuncs, and each one casts the resource, copies its fields and
 * stores the new action at array.CurrentIndex. Mix and delay values are scaled from milliseconds
 * to seconds, while the duration stays in milliseconds.
 */
using Evtero.Resource.Scene.V3;
using Evtero.Scene.Builders.V3;

namespace Evtero.Scene.V3.Spine4
{
    public static class SpineActionBuilder
    {
        public static void RegisterBuilder()
        {
            // Both functions registered under keys 12 and 11 cast to SpineAnimationActionResource,
            // so any other resource type reaching them throws InvalidCastException.
            ActionBuilder.BuildFuncs[12] = BuildAddAnimationAction;
            ActionBuilder.BuildFuncs[11] = BuildSetAnimationAction;
        }

        private static void BuildAddAnimationAction(ActionResource resource, ActionArray array)
        {
            SpineAnimationActionResource animationActionResource = (SpineAnimationActionResource)resource;
            // Multiplying by 0.001 turns milliseconds into the seconds the Spine runtime uses. For
            // example, a MixDuration of 250 becomes 0.25.
            array.Actions[array.CurrentIndex] = new SpineAddAnimationAction
            {
                DurationInMilliseconds = animationActionResource.Duration,
                Name = animationActionResource.Name,
                TrackIndex = animationActionResource.Track,
                MixDuration = animationActionResource.MixDuration * 0.001f,
                Delay = animationActionResource.Delay * 0.001f,
                Loop = animationActionResource.Loop,
            };

        }

        /// <summary>
        /// Same field mapping as the add builder, except that it creates a SpineSetAnimationAction,
        /// whose Begin never reads Delay.
        /// </summary>
        private static void BuildSetAnimationAction(ActionResource resource, ActionArray array)
        {
            SpineAnimationActionResource animationActionResource = (SpineAnimationActionResource)resource;
            array.Actions[array.CurrentIndex] = new SpineSetAnimationAction
            {
                DurationInMilliseconds = animationActionResource.Duration,
                Name = animationActionResource.Name,
                TrackIndex = animationActionResource.Track,
                MixDuration = animationActionResource.MixDuration * 0.001f,
                Delay = animationActionResource.Delay * 0.001f,
                Loop = animationActionResource.Loop,
            };
        }
    }
}
