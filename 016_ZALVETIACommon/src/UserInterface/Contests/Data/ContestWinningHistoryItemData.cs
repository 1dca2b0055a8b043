/*
 * Pairs a winning-history DTO with a lobby icon control that Lazy creates on the first
 * GetMachineButton call and returns again on later calls; Dto stays replaceable.
 */
using System;
using ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems;
using Slots.Common.API.Model.Contests;

namespace ZALVETIA.Common.UserInterface.Contests.Data {
    public class ContestWinningHistoryItemData {
        private readonly Lazy<ILobbyIconUiControl> _lazyButton;
        public WinningHistoryItem Dto { get; set; }

        public ILobbyIconUiControl GetMachineButton () {
            return _lazyButton.Value;
        }

        public ContestWinningHistoryItemData(WinningHistoryItem dto,
            Lazy<ILobbyIconUiControl> button) {
            Dto = dto;
            _lazyButton = button;
        }
    }
}
