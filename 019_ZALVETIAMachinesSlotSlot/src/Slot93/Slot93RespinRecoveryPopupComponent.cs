/*
 * Skips the base respin recovery popup for scatter responses. For those,
 * Slot93ScatterGameSelectorComponent tries its scatter popup when respin recovery is entered.
 */
using ZALVETIA.Common.UI.Model;
using ZALVETIA.Machines.Slot.Slot.Slot57;
using ContentSystem.Scenes;
using Evtero.Scene.V3;
using ReelsEngine;
using ReelsEngine.BaseGame;

namespace ZALVETIA.Machines.Slot.Slot.Slot93
{
    internal class Slot93RespinRecoveryPopupComponent : RespinRecoveryPopupComponent
    {
        protected override void OnRespinRecovery(ReelsEngine.BaseGame.ReelNetAPI.SpinResponse response)
        {
            if (response.IsScatter)
            {
                return;
            }

            base.OnRespinRecovery(response);
        }
    }
}
