using ContentSystem.Scenes;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Scene.V2;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.V2ToV3Migration;
using Slots.Common.Machines;
using ZALVETIA.Machines.Shared;

namespace ZALVETIA.Machines.Slot.Components.Stack
{
    /// <summary>
    /// A stack's multiplier (98's stacked symbols): the placeholder, moved over the stack's first icon, shows "x" and
    /// the multiplier for a while and hides again; a stack with no multiplier above 1 shows nothing. Its time is
    /// invented.
    /// </summary>
    public class MultiplierStackedAnimation : StackedAnimation
    {
        /// <summary>How long the multiplier shows (invented).</summary>
        public const int ShowMilliseconds = 1500;

        private readonly SceneVersion _sceneVersion;

        public MultiplierStackedAnimation(IResourceFactory resourceFactory, GameComponent placeholder, Vector2D iconBounds,
            SceneVersion sceneVersion) : base(resourceFactory, placeholder, iconBounds)
        {
            _sceneVersion = sceneVersion;
        }

        public override AbstractIntervalAction Play(SuperStack stack, int slotRows)
        {
            if (_placeholder == null || stack?.IconPositions == null || stack.IconPositions.Count == 0 || stack.Multiplier <= 1)
            {
                return new EmptyIntervalAction();
            }

            var first = stack.IconPositions[0];
            return new SequenceInterval(
                new FuncIntervalAction(() =>
                {
                    if (_placeholder is SceneObject sceneObject)
                    {
                        sceneObject.TransformModel.Position = new Vector2D(first / slotRows * _iconBounds.X, first % slotRows * _iconBounds.Y);
                    }
                    _placeholder.ChangeText("x" + stack.Multiplier);
                    _placeholder.SetVisibility(true);
                }),
                new EmptyIntervalAction { DurationInMilliseconds = ShowMilliseconds },
                new FuncIntervalAction(() => _placeholder.SetVisibility(false)));
        }
    }
}
