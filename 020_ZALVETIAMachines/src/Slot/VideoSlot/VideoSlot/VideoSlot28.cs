/*
 * Handles scatters for slot 28. When the spin result is free spins without a scatter, it shows the
 * free-spin intro popup undimmed. Otherwise it finishes the scatter action at once.
 */
using Evtero;
using Evtero.AudioPlayers;
using Evtero.Components;
using Evtero.Content;
using Evtero.Scene.V1;
using Evtero.Scene.V2;
using Evtero.Scene.V2.Builders.V2;
using Evtero.Scene.V3;
using Evtero.Sprite;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using Slots.Common.API.Model.Machine;
using Slots.Common.DeviceInfo;
using Slots.Common.Plugin;
using Slots.Common.Screen;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Sound;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

namespace ZALVETIA.Machines.Slot.VideoSlot.VideoSlot
{
	public class VideoSlot28 : ZALVETIA.Machines.VideoSlot.VideoSlot.VideoSlotPlugin
    {
	    public VideoSlot28(SlotsGame game, IGameService gameService, UserSettings userSettings, GameSession gameSession, IDispatcher dispatcher, IUiControlFactory uiFactory)
            : base(game, 28, gameService, userSettings, gameSession, dispatcher, uiFactory, true)
        { }

        protected override void OnStartScatter(IScattterAction action)
        {
            if (ZALVETIA.Machines.VideoSlot.SpinResultHelper.IsFreeSpinsWithoutScatter(this, m_spinResult))
            {
                // Equal freeSpins and totalFreeSpins, such as 10 and 10, select "freespins";
                // unequal values, such as 15 and 10, select "freespins_add".
                string nameState = m_spinResult.totalFreeSpins == m_spinResult.freeSpins ? "freespins" : "freespins_add";
                ShowFreeSpinIntroPopup(action, false, nameState);
            }
            else
            {
                // With no free spins of this kind, the scatter action ends immediately without any
                // popup.
                action.Finish();
            }
        }
    }
}
