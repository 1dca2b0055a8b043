using System;
using System.Threading.Tasks;
using Evtero;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V2ToV3Migration;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using XLog;
using ZALVETIA.Machines.Slot.Components;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.ExtraWinsComponents
{
    /// <summary>
    /// The machine's own big and mega win popups in place of the host's: after a spin the server calls a big win
    /// (BIGWIN, BIGWIN_AND_DUST) or a mega win (MEGA_WIN), where the host enables it, the popup's scene (its path in
    /// the machine's package) is put over the game at the given scale (unscaled where a machine gives none; the scale's meaning is invented), played
    /// through its animation state and taken away; the slot waits until it has played.
    /// </summary>
    public class CustomExtraWinComponent : SlotComponent, IRunnerComponent
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(CustomExtraWinComponent));

        private readonly string _bigWinScene;
        private readonly string _bigWinAnimation;
        private readonly string _megaWinScene;
        private readonly string _megaWinAnimation;
        private readonly float _scale;

        public CustomExtraWinComponent(string bigWinScene, string bigWinAnimation, string megaWinScene, string megaWinAnimation,
            float scale = 1f)
        {
            _bigWinScene = bigWinScene;
            _bigWinAnimation = bigWinAnimation;
            _megaWinScene = megaWinScene;
            _megaWinAnimation = megaWinAnimation;
            _scale = scale;
        }

        public void Run(Awaiter<bool> awaiter = null)
        {
            var response = CurrentResponse;
            var features = MachineEnvironment.PluginFeatures;
            if (response == null || features == null)
            {
                return;
            }
            if (features.IsMegaWinEnabled && response.WinType == MegaWinComponent.MegaWinType)
            {
                ShowAsync(_megaWinScene, _megaWinAnimation, awaiter);
            }
            else if (features.IsBigWinEnabled
                     && (response.WinType == BigWinComponent.BigWinType || response.WinType == BigWinComponent.BigWinAndDustType))
            {
                ShowAsync(_bigWinScene, _bigWinAnimation, awaiter);
            }
        }

        private async void ShowAsync(string scenePath, string animation, Awaiter<bool> awaiter)
        {
            awaiter?.AddRef();
            GameComponent popup = null;
            var gameScene = LoadContext.GameScene;
            try
            {
                popup = ZALVETIA.Machines.Shared.Utils.Load(LoadContext.ResourceFactory, scenePath, LoadContext.SlotParams.SceneVersion);
                popup.Initialize();
                popup.GetTransformModel().Scale = new Vector2D(_scale, _scale);
                gameScene.AddChild(popup);
                await popup.PostStateMachineEventAsync(animation);
            }
            catch (Exception exception)
            {
                Log.Error("The win popup failed", exception);
            }
            finally
            {
                if (popup != null)
                {
                    gameScene.RemoveChild(popup, ComponentRemoveMode.Remove);
                    popup.Dispose();
                }
                awaiter?.Release();
            }
        }
    }
}
