using Evtero.Content;
using Evtero.Scene.V2;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;

namespace ZALVETIA.Machines.VideoSlot.VideoSlot
{
    /// <summary>
    /// The popup that ends a video slot's free spins: the slot's end-of-free-spins scene (scene 2.0, beside the
    /// start one) showing what the free spins won and how many were played, closed by its close button.
    /// </summary>
    public class FreeSpinsResultsPopup : Popup
    {
        public const string SceneFile = "slot/popups/end_freespins/scene.object";

        public FreeSpinsResultsPopup(SlotsGame game, IContentManager commonContentManager, string package, long winAmount,
            int totalFreeSpins, SceneObject container, PluginConfiguration config)
            : base(game, commonContentManager,
                new PopupConfig(package, SceneFile, config?.GetValue(ConfigurationSectionType.Scatter, "closeButton") ?? "closeButton", "true"),
                container)
        {
            WinAmount = winAmount;
            TotalFreeSpins = totalFreeSpins;
            _scene.FindById("win_text")?.ChangeText(winAmount);
            _scene.FindById("spins_text")?.ChangeText(totalFreeSpins);
        }

        public long WinAmount { get; }

        public int TotalFreeSpins { get; }
    }
}
