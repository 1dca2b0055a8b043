/*
 * Extends the plugin factory contract with creating a slot game from game subtype info and a
 * request facade.
 */
using Slots.Common;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.Machines;
using ZALVETIA.Machines.Slot.SlotCommon;

namespace ZALVETIA.Machines.Slot.Factory
{
	public interface ISlotGameFactory:IPluginFactory
	{
		IAbstractSlotGame CreateSlotGame(GameSubType gameInfo, IRequestFacade requestFacade);
    }
}
