using System.Collections.Generic;
using Slots.Common.API.Model.Rooms;
using Slots.Common.API.Model.LobbyService.Games;

namespace ZALVETIA.Common.Model.Plugins
{
	/// <summary>
	/// Games, RootGame and the lookups read state that SetGamesInfo supplies, so they depend on
	/// SetGamesInfo having run first.
	/// </summary>
	public interface IPluginsManager
	{
		#region Public properties

		/// <summary>
		/// Gets list of all plugins with information.
		/// </summary>
		List<GameSubType> Games { get; }

		/// <summary>
		/// Gets information about feature machine.
		/// </summary>
		/// <returns></returns>
		GameSubType GetFeaturedMachine();

		/// <summary>
		/// Gets information about autofeed machine
		/// </summary>
		/// <returns></returns>
		GameSubType GetMachineWithTallIcon();

		/// <summary>
		/// Gets information about machine with specified identifier.
		/// </summary>
		/// <param name="gameSubTypeId">Identifier of desired machine.</param>
		/// <returns></returns>
		GameSubType GetGameInfo(int gameSubTypeId);

		/// <summary>
		/// Gets information about elite machine.
		/// </summary>
		/// <returns></returns>
		GameSubType GetEliteMachine();

		/// <summary>
		/// Gets the golden room minimum level.
		/// </summary>
		/// <returns></returns>
		int GetGoldenRoomLevel();

		/// <summary>
		/// Check that game is available for building or not.
		/// </summary>
		/// <param name="gameInfo"></param>
		/// <returns></returns>
		bool IsAvailable(GameSubType gameInfo);

		/// <summary>
		/// Check that specified game is supported by game.
		/// </summary>
		/// <param name="gameSubTypeId"></param>
		/// <returns></returns>
		bool IsGameSupported(int gameSubTypeId);

		/// <summary>
		/// Get lobby room id for game.
		/// </summary>
		/// <param name="subGameId"></param>
		/// <returns></returns>
		int GetRoomIdForGame(int subGameId);

		/// <summary>
		/// Check whether game is locked or not.
		/// </summary>
		/// <param name="gameInfo"></param>
		/// <returns></returns>
		bool IsLocked(GameSubType gameInfo);

		/// <summary>
		/// Check whether game is locked or not.
		/// </summary>
		/// <param name="gameSubTypeId"></param>
		/// <returns></returns>
		bool IsLocked(int gameSubTypeId);

		/// <summary>
		/// Check whether game needs application update or not.
		/// </summary>
		/// <param name="gameInfo"></param>
		/// <returns></returns>
		bool NeedApplicationUpdate(GameSubType gameInfo);

		/// <summary>
		/// Gets the GamesInfo
		/// </summary>
		GameType RootGame { get; }
		
		#endregion

		#region Public functionality

		/// <summary>
		/// Setups games info.
		/// </summary>
		/// <param name="gamesInfo">Games info.</param>
		/// <returns></returns>
		bool SetGamesInfo(GameType gamesInfo);

		/// <summary>
		/// Sets games info.
		/// </summary>
		/// <param name="getGamesInfoResponse">Games info.</param>
		/// <returns></returns>
		bool SetGamesInfo(GetGamesInfoResponse getGamesInfoResponse);

		/// <summary>
		/// Should game be show in contests.
		/// </summary>
		/// <param name="gameSubTypeId">Game id</param>
		/// <returns></returns>
		bool ShowInContests(int gameSubTypeId);

		#endregion
	}
}
