using Evtero;
using Evtero.Components;
using Evtero.Scene.V2ToV3Migration;
using ReelsEngine.V2ToV3Migration;

namespace ZALVETIA.Machines.Slot.Preloader
{
    /// <summary>A slot's loading scene shown while it loads: its progress text shows the percent loaded.</summary>
    public class PreloaderControl : AbstractPreloaderControl
    {
        public const string ProgressTextName = "progress_text";

        private readonly GameComponent _scene;

        public PreloaderControl(Game game, GameComponent scene) : base(game)
        {
            _scene = scene;
            if (scene is Evtero.Scene.V3.AbstractNode node)
            {
                // A V3 loading scene stands under the control in the adapter, as the slot's own scene does.
                AddChild(new SceneObject2Node(game, node));
            }
            else if (scene != null)
            {
                this.AddChild(scene);
            }
        }

        public int Progress { get; private set; }

        public override void Report(int percent)
        {
            Progress = percent;
            var text = _scene?.BfSearch<GameComponent>(ProgressTextName);
            if (text != null && text.IsTextComponent())
            {
                text.ChangeText(percent + "%");
            }
        }
    }
}
