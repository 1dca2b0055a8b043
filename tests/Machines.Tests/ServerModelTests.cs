/*
 * Checks the server's model classes on their own, with no server running. The tests cover a bonus
 * level answer read from JSON with its additional values, spin result icon lookups by cell and by
 * flat restored index, the conversion of a spin result into the reels engine's response, and a
 * progressive state's total bet multiplier.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Slots.Common.API.Model.Machine;

namespace Machines.Tests
{
    public class ServerModelTests
    {
        [Fact]
        public void RestoredBonusValuesReadAsThePicksUseThem()
        {
            var response = JsonConvert.DeserializeObject<BonusLevelResponse>(
                "{\"values\":[100,0,250],\"additionalValues\":{\"KEYPOSITION\":2,\"RESTORE_ICONS\":[5,0,7],\"NAME\":\"x\"}}");

            // The values are read back only after this call has run.
            response.GameRestoreHack();

            Assert.Equal(2, (int)response.additionalValues["KEYPOSITION"]);
            Assert.Equal(new List<int> { 5, 0, 7 }, response.GetAdditionalValueList<int>("RESTORE_ICONS"));
            // When the key is present, its stored value 2 is returned instead of the given
            // default.
            Assert.Equal(2, response.GetAdditionalValue("KEYPOSITION", 0));
            // When the key is absent, the given default 9 is returned.
            Assert.Equal(9, response.GetAdditionalValue("MISSING", 9));
            // A key that is not present gives null, not an empty list.
            Assert.Null(response.GetAdditionalValueList<int>("FAILS"));
        }

        [Fact]
        public void SpinResultFindsIconsByCellAndRestoredIconsRowByRow()
        {
            // viewReels[row][reel]: 3 reels of 2 rows.
            var result = new SpinResult
            {
                viewReels = new List<List<int>> { new List<int> { 1, 9, 3 }, new List<int> { 9, 2, 4 } },
                restoredIconsIndexes = new List<int> { 1, 5 }
            };

            // Reel is the column and Line the row. The two 9s are found row by row: row 0 reel 1
            // first, then row 1 reel 0.
            var nines = result.FindIcons(new List<int> { 9 });
            Assert.Equal(2, nines.Count);
            Assert.Equal((1, 0), (nines[0].Reel, nines[0].Line));
            Assert.Equal((0, 1), (nines[1].Reel, nines[1].Line));

            // Flat index 1 is reel 1 of row 0 (icon 9), index 5 reel 2 of row 1 (icon 4).
            var restored = result.FindRestoredIcons();
            Assert.Equal((1, 0, 9), (restored[0].Reel, restored[0].Line, restored[0].DrawableIndex));
            Assert.Equal((2, 1, 4), (restored[1].Reel, restored[1].Line, restored[1].DrawableIndex));
            // Filtering by icon 4 leaves only flat index 5.
            Assert.Single(result.FindRestoredIcons(new List<int> { 4 }));
        }

        [Fact]
        public void SpinResultGivesTheReelsEngineItsWinsBetAndFreeSpins()
        {
            var result = new SpinResult
            {
                winLines = new List<WinLineResult> { new WinLineResult { lineId = 3, icons = new List<int> { 0, 5, 10 }, winAmount = 40 } },
                winAmount = 40,
                bet = new GameFeature { id = 7, value = 20 },
                scatter = true,
                freeSpins = 10,
                totalFreeSpins = 10,
                progressiveStates = new List<ProgressiveState>()
            };

            // Every field checked below comes from this one conversion.
            var response = result.ToSpinResponse();

            Assert.Equal(3, response.WinLines[0].LineIndex);
            Assert.Equal(40, response.WinAmount);
            Assert.Equal((7, 20), (response.Bet.Id, response.Bet.Value));
            // With scatter set and 10 of 10 free spins, the free spins are reported as beginning,
            // with a count of 10.
            Assert.True(response.FreeSpins.IsBegin);
            Assert.Equal(10, response.FreeSpins.Count);
            // The converted response holds the same list instance, not a copy.
            Assert.Same(result.progressiveStates, response.ProgressiveStates);
        }

        [Fact]
        public void ProgressiveTotalBetMultiplierIsTheLastCheckpointOfItsKind()
        {
            var state = new ProgressiveState
            {
                checkpoints = new List<ProgressiveCheckpoint>
                {
                    new ProgressiveCheckpoint { winType = ProgressiveState.TotalBetMultiplierPrize, value = 5 },
                    new ProgressiveCheckpoint { winType = "COLLECT_COINS_PRIZE_POOL", value = 1000 },
                    new ProgressiveCheckpoint { winType = ProgressiveState.TotalBetMultiplierPrize, value = "12.5" }
                }
            };

            // The last total-bet-multiplier checkpoint wins, and its string "12.5" is read as the
            // number 12.5. The earlier 5 and the coin-pool checkpoint are passed over.
            Assert.Equal(12.5, state.GetTotalBetMultiplier());
            Assert.True(state.HasCheckpoint(c => c.winType == "COLLECT_COINS_PRIZE_POOL"));
            // A state with no checkpoints set gives a multiplier of 0.
            Assert.Equal(0, new ProgressiveState().GetTotalBetMultiplier());
        }
    }
}
