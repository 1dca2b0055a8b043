/*
 * Checks the dragon-run feature game from the server's state to the board's tile states.
 * DragonRunGameInfo reads the board position, the tiles and the wheels from the state response.
 * The board is filled with tile controls by index, and the state's tile types and the starting
 * position then set the board's rewards and which tiles are enabled. A spin response becomes a
 * step model. The test applies the step by hand: it makes the tiles passed over disappear and
 * rewards the tile landed on.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Ext;
using Evtero.Platform.Null;
using Evtero.Scene.V3;
using Slots.Common.API.Model.DragonRun.DTO;
using Xunit;
using ZALVETIA.Common.UI.Model.DragonRun;
using ZALVETIA.Common.UI.Model.DragonRun.Models;
using ZALVETIA.Common.UI.Model.DragonRun.Tiles;

namespace Lobby.Tests
{
    public class FeatureGameTests
    {
        /// <summary>
        /// Every tile's state machine gets these six states, in this order.
        /// </summary>
        private static readonly string[] TileStates = { "default", "FallEnabled", "enable", "disappear", "disable", "rewarded" };

        [Fact]
        public void DragonRunReadsItsBoardFromTheStateAndAStepRewardsTheTileItLandsOn()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);

            var state = new DragonRunCurrentStateResponse
            {
                BoardId = 15,
                Position = 1,
                SecPerStep = 30,
                Tiles = new List<DragonRunBoardTileItemResponse>
                {
                    new DragonRunBoardTileItemResponse { Position = 3, Tile = "COIN" },
                    new DragonRunBoardTileItemResponse { Position = 5, Tile = "SHIELD" },
                },
                Wheels = new List<DragonRunWheelInfoResponse>
                {
                    new DragonRunWheelInfoResponse
                    {
                        // A paid wheel is read as the Extra wheel type, as the first assert after
                        // DragonRunGameInfo is built checks.
                        PaidWheel = true,
                        Wedges = new List<DragonRunWheelWedgeResponse>
                        {
                            new DragonRunWheelWedgeResponse { WedgeId = 2, WedgeValue = 3 },
                            new DragonRunWheelWedgeResponse { WedgeId = 1, WedgeValue = 2, HasShield = true },
                        }
                    }
                },
                ShieldBalance = new DragonRunShieldBalanceResponse { Balance = 2, Cap = 5 },
            };
            var info = new DragonRunGameInfo(state);
            Assert.Equal(DragonRunWheelType.Extra, info.Wheels.Single().WheelType);
            // The wedges come back ordered by id, 1 then 2, even though the response lists them as
            // 2 then 1.
            Assert.Equal(new[] { 1, 2 }, info.Wheels.Single().Wedges.Select(w => w.WedgeId));
            Assert.Null(info.HitModel);

            var spots = Enumerable.Range(0, 15).Select(i => BlankScene.Node(new ControlNode(game), "spot_" + i)).ToArray();
            var board = new DragonRunBoardTiles15UiControl(BlankScene.Node(new ContainerNode(game), "root", spots));
            board.Initialize();
            var tiles = new List<TileUiControl>();
            var machines = new List<ControlNode>();
            // Each tile gets its own state machine under its own root, and that machine is kept in
            // machines[i] so the test can check the tile's state.
            for (int i = 0; i < 15; i++)
            {
                machines.Add(BlankScene.WithStates(BlankScene.Node(new ControlNode(game), "spotStateMachine",
                    BlankScene.Node(new ColorCorrectionNode(game), "spotsRewardHolder")), TileStates));
                var tile = new TileUiControl(BlankScene.Node(new ContainerNode(game), "root", machines[i]));
                tile.Initialize();
                board[i] = tile;
                tiles.Add(tile);
            }
            foreach (var tileInfo in info.TilesInfo)
            {
                // Only positions 3 and 5 get a reward type, COIN and SHIELD.
                board[tileInfo.Position].RewardType = tileInfo.TileType;
            }
            // With Position 1, Skip enables tiles 1 to 14. Tile 0 is left in its default state.
            foreach (var tile in board.Tiles.Skip(info.Position))
            {
                tile.Enable();
            }

            // The wheel moves the dragon two tiles on, onto the coin tile.
            var step = new DragonRunStepModel(new DragonRunSpinResponse
            {
                Position = 3,
                WedgeId = 1,
                TileType = "COIN",
                RewardInfo = new TileRewardInfoResponse { Amount = 500 },
                NextStepAvailable = true,
            });
            // The step goes from position 1 to 3, so this loop makes tiles 1 and 2 disappear. Tile
            // 3, the one landed on, is rewarded instead.
            for (int i = info.Position; i < step.Position; i++)
            {
                board[i].Disappear();
            }
            Assert.Equal(DragonRunTileType.COIN, board[step.Position].RewardType);
            Assert.Equal(500, step.RewardInfo.Amount);
            board[step.Position].RewardedState();

            // The board's indexer and its Tiles list refer to the same tile controls that were
            // added.
            Assert.Same(tiles[3], board.Tiles[3]);
            Assert.True(machines[1].IsInState("disappear") && machines[2].IsInState("disappear"));
            Assert.True(machines[0].IsInState("default"));
            Assert.True(board.Tiles[4].IsEnabled);
            // A rewarded tile is never greyed out.
            board[3].Disable();
            Assert.True(machines[3].IsInState("rewarded"));
            Assert.Equal(DragonRunTileType.SHIELD, board[5].RewardType);
        }
    }
}
