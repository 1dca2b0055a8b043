using System.Collections.Generic;

namespace Slots.Common.API.Model.LobbyService.Games
{
    /// <summary>
    /// A machine of the lobby as the lobby service describes it.
    /// </summary>
    public class GameSubType
    {
        public int gameSubTypeId;

        public int assetId;

        /// <summary>
        /// The level type that unlocks the machine.
        /// </summary>
        public int levelTypeId;

        public bool newGame;

        public bool featureGame;

        public bool upcomming;

        public bool maintenanceMode;

        public bool vipEnabled;

        public bool additionalFeatureEnabled;
    }

    /// <summary>
    /// The root of the lobby's games: the machines it offers.
    /// </summary>
    public class GameType
    {
        public List<GameSubType> gameSubTypes = new List<GameSubType>();
    }

    /// <summary>
    /// The lobby service's answer to the games request.
    /// </summary>
    public class GetGamesInfoResponse
    {
        public GameType gameType;
    }
}
