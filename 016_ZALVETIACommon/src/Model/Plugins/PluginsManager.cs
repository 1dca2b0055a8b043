using System;
using System.Collections.Generic;
using Slots.Common.API.Model.LobbyService.Games;

namespace ZALVETIA.Common.Model.Plugins
{
	/// <summary>
	/// The lobby's machines as the server's games info names them: which there are, which is
	/// featured, which are available and which the user's level still locks.
	/// </summary>
	public class PluginsManager : IPluginsManager
	{
		/// <summary>
		/// The user's level; a machine whose unlock level is above it is locked. The host sets it
		/// as the user levels up.
		/// </summary>
		public int UserLevel { get; set; }

		public GameType RootGame { get; private set; }

		public List<GameSubType> Games => RootGame != null ? RootGame.gameSubTypes : new List<GameSubType>();

		public GameSubType GetFeaturedMachine()
		{
			return Games.Find(g => g.featureGame);
		}

		/// <summary>
		/// The games info marks no machine for a tall icon, so there is none.
		/// </summary>
		public GameSubType GetMachineWithTallIcon()
		{
			return null;
		}

		public GameSubType GetGameInfo(int gameSubTypeId)
		{
			return Games.Find(g => g.gameSubTypeId == gameSubTypeId);
		}

		/// <summary>
		/// The elite machine is the one open to VIP users.
		/// </summary>
		public GameSubType GetEliteMachine()
		{
			return Games.Find(g => g.vipEnabled);
		}

		/// <summary>
		/// Nothing calls it, and the games info names no rooms.
		/// </summary>
		public int GetGoldenRoomLevel()
		{
			throw new NotSupportedException("The games info names no golden room level.");
		}

		/// <summary>
		/// An upcoming machine or one in maintenance can't be built.
		/// </summary>
		public bool IsAvailable(GameSubType gameInfo)
		{
			return gameInfo != null && !gameInfo.upcomming && !gameInfo.maintenanceMode;
		}

		public bool IsGameSupported(int gameSubTypeId)
		{
			return GetGameInfo(gameSubTypeId) != null;
		}

		/// <summary>
		/// Nothing calls it, and the games info names no rooms.
		/// </summary>
		public int GetRoomIdForGame(int subGameId)
		{
			throw new NotSupportedException("The games info names no rooms.");
		}

		public bool IsLocked(GameSubType gameInfo)
		{
			return gameInfo.levelTypeId > UserLevel;
		}

		/// <summary>
		/// A machine that the games info doesn't name stays locked.
		/// </summary>
		public bool IsLocked(int gameSubTypeId)
		{
			GameSubType gameInfo = GetGameInfo(gameSubTypeId);
			return gameInfo == null || IsLocked(gameInfo);
		}

		/// <summary>
		/// The games info asks for no application version, so no machine needs an update.
		/// </summary>
		public bool NeedApplicationUpdate(GameSubType gameInfo)
		{
			return false;
		}

		public bool SetGamesInfo(GameType gamesInfo)
		{
			if (gamesInfo == null)
			{
				return false;
			}
			RootGame = gamesInfo;
			return true;
		}

		public bool SetGamesInfo(GetGamesInfoResponse getGamesInfoResponse)
		{
			return SetGamesInfo(getGamesInfoResponse?.gameType);
		}

		/// <summary>
		/// Contests show the machines of the games info that can be played.
		/// </summary>
		public bool ShowInContests(int gameSubTypeId)
		{
			return IsAvailable(GetGameInfo(gameSubTypeId));
		}
	}
}
