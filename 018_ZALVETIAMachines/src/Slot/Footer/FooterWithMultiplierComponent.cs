using Evtero.Scene.V3;
using ZALVETIA.Machines.Slot.Events;

namespace ZALVETIA.Machines.Slot.Footer
{
    /// <summary>
    /// A footer that also shows the bet multiplier of the last spin ("x2") in its scene's "multiplier"
    /// text, beside the win it shows as every footer does; a spin without one shows x1.
    /// </summary>
    public class FooterWithMultiplierComponent : FooterComponent
    {
        public const string MultiplierNodeName = "multiplier";

        public override void Handle(SlotEvents.Win message)
        {
            base.Handle(message);
            var multiplier = _responseWrapper?.SpinResult?.betMultiplier;
            var text = _footer.SlotFooter?.SceneObject?.BfSearch<BitmapTextNode>(MultiplierNodeName);
            if (text != null)
            {
                text.TextRenderer.Text = "x" + (multiplier == null || multiplier.value <= 0 ? 1 : multiplier.value);
            }
        }
    }
}
