/*
 * Declares a factory for lobby scene items: separators, room and feature buttons, machine holders
 * and seasonal elements. Most getters return synchronously; the wide and infinity lobby buttons
 * are the two that must be awaited.
 */
using System.Threading.Tasks;
using ZALVETIA.Common.UI.UserInterface.Lobby.Items;
using ZALVETIA.Common.UI.UserInterface.Lobby.Items.GeneralBigButtonItem;
using ZALVETIA.Common.UI.UserInterface.Lobby.Items.LobbyInlineMachines;
using ZALVETIA.Common.UserInterface.Lobby.Items;
using ZALVETIA.Common.UserInterface.Lobby.Items.Xmas;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UI.UserInterface.Lobby
{
    public interface ILobbySceneItemsFactory
    {
        AbstractNode GetSeparator();
        LobbyGoldenRoomButtonUiControl GetGoldenRoomButton();
        IFeatureLobbyButtonWithImageItem GetGeneralBigButton();
        Task<IFeatureLobbyButtonWithImageItem> GetWideLobbyButtonAsync();
        Task<LobbyInfinityButton> GetInfinityLobbyButtonAsync();
        AbstractNode GetXmasButton();
        /// <summary>
        /// Both indexes default to -1, so a call to GetMachineHolder() with no arguments passes -1
        /// twice; GetXmasMachine likewise defaults its single index to -1.
        /// </summary>
        AbstractNode GetMachineHolder(int machineIndex1 = -1, int machineIndex2 = -1);
        AbstractNode GetXmasMachine(int machineIndex1 = -1);
        LobbyXmasProgressBarItem GetXmasProgressBar();
        AbstractNode GetXmasButtonHolder();
        LobbyButtonXmasUiControl GetButtonXmas();
        LobbyChallengeButtonItem GetChallengeButton();
        LobbyInline2MachinesHolder GetInline2MachinesHolder();
        /// <summary>
        /// Unlike the other machine getters, this index has no default and must be passed.
        /// </summary>
        AbstractNode GetHighLimitRoomMachineHolder(int machineIndex1);
    }
}
