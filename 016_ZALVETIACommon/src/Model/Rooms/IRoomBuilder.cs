using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.API.Model.LobbyService.Games;
using Slots.Common.API.Model.Rooms;
using ZALVETIA.Common.UserInterface.GameIconFactory.SceneItems;
using System;
using System.Collections.Generic;

namespace ZALVETIA.Common.Model.Rooms
{
	/// <summary>
	/// Room builder interface. 
	/// </summary>
	public interface IRoomBuilder : IDisposable
	{
		/// <summary>
		/// This is the scroll area that holds the built room's content.
		/// </summary>
		ScrollAreaNode RoomScroll { get; }

		/// <summary>
		/// Builds the room.
		/// </summary>
		/// <param name="roomId">Room identifier.</param>
		/// <param name="gamesPages">List of games pages.</param>
		/// <param name="lobbyRooms"></param>
		/// <param name="icons"></param>
		void BuildRoom(int roomId, List<ContainerNode> gamesPages, List<LobbyRoom> lobbyRooms, Dictionary<int, ILobbyIconUiControl> icons);

		/// <summary>
		/// Loads the room.
		/// </summary>
		/// <param name="fromRoom"></param>
		/// <param name="usingTransitions"></param>
		void LoadRoom(RoomName fromRoom, bool usingTransitions);

		/// <summary>
		/// Unloads the room.
		/// </summary>
		void UnLoadRoom();

		/// <summary>
		/// Updates room information.
		/// </summary>
		/// <param name="roomInfo"></param>
		void UpdateRoomInfo(List<LevelBasedRoomConfiguration> roomInfo);
	}

	/// <summary>
	/// Wrapper that contains room builder and additional information.
	/// </summary>
	public struct RoomBuilder
	{
		/// <summary>
		/// Room config identifier.
		/// </summary>
		/// <remarks>
		/// Room config is 'real' room that described in Product Catalog and returned form server.
		/// </remarks>
		public int Id;

		/// <summary>
		/// Room type.
		/// </summary>
		public RoomType Type;

		/// <summary>
		/// Builder that should be used.
		/// </summary>
		public IRoomBuilder Builder;

		/// <summary>
		/// Name of the room.
		/// </summary>
		public RoomName Name;
	}
}
