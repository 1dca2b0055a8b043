/*
 * Drives a FreeFallReelsEngine by hand with no host, on a NullPlatform game with stub reel config,
 * icon containers and icon model, fed by a LongIconEnumerator seeded with initial and spun reels.
 * The test calls Update itself at fixed 20 ms frames. It starts every symbol falling, stops each
 * one on a given index, then hides one symbol and moves the rest down to check the refill. Along
 * the way it counts the engine's accelerated and stopped events.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Platform.Null;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Core.Icons;
using ZALVETIA.Machines.Slot.SlotCommon.Slot57;

namespace Machines.Tests
{
    public class FreeFallReelsTests
    {
        /// <summary>
        /// Two reels of three lines with 100 × 100 symbols in a 200 × 300 slot, updated at 50
        /// frames per second; it has no easing functions.
        /// </summary>
        private class Config : IReelsConfig
        {
            public Vector2D SlotPosition => Vector2D.Zero;
            public Vector2D SlotSize => new Vector2D(200, 300);
            public Vector2D SymbolSize => new Vector2D(100, 100);
            public Vector2D Offset => Vector2D.Zero;
            public float FPS => 50;
            public int ReelCount => 2;
            public int LineCount => 3;
            public Func<float, float, float, float> GetStartEasing(int reelIndex) => null;
            public Func<float, float, float, float> GetStopEasing(int reelIndex) => null;
        }

        /// <summary>
        /// Draw containers that start with an empty icon list and have no game component behind
        /// them.
        /// </summary>
        private class Icons : IReelsIconsObject
        {
            public List<IconsInfo> DrawableIcons { get; set; } = new List<IconsInfo>();
            public IComparer<IconsInfo> IconDrawOrderComparer { get; set; }
            public GameComponent GameComponent => null;
        }

        /// <summary>
        /// Each reel has 10 icons and no graphics or sounds, so the engine works only with indexes.
        /// </summary>
        private class IconModel : IIconModel
        {
            public int IconCount(int reelIndex) => 10;
            public GameComponent Icon(int iconIndex, bool animated, int reelIndex = 0) => null;
            public ISoundPlayerWrapper GetIconSound(int iconIndex) => null;
        }

        [Fact]
        public void Symbols_fall_out_land_on_their_rows_with_the_answer_and_fill_the_rows_of_exploded_ones_from_above()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            var enumerator = new LongIconEnumerator(2, 3, new List<IconDescr> { new IconDescr(9, 2) });
            // Three lists of two values each, one per line across the two reels; the spun lists
            // below have the same shape.
            enumerator.SetInitialReels(new List<List<int>> { new List<int> { 1, 1 }, new List<int> { 2, 2 }, new List<int> { 3, 3 } });
            enumerator.SetSpinedReels(new List<List<int>> { new List<int> { 4, 4 }, new List<int> { 5, 5 }, new List<int> { 6, 6 } });
            // Initialize returns a less specific type, so the result is cast back to reach the
            // free-fall members.
            var engine = (FreeFallReelsEngine)new FreeFallReelsEngine(game, new Icons(), new Icons(), new IconModel(), new Config(), enumerator).Initialize();
            int accelerated = 0, stopped = 0;
            engine.EntityAccelerated += e => accelerated++;
            engine.EntityStoped += e => stopped++;
            uint frame = 0;
            // Each call advances the game clock by 20 ms a frame, which matches the config's 50
            // FPS (1000 / 50 = 20 ms); 100 frames is 2 seconds.
            void Frames(int count)
            {
                for (var i = 0; i < count; i++)
                {
                    frame++;
                    engine.Update(new GameTime(frame, TimeSpan.FromMilliseconds(20 * frame), TimeSpan.FromMilliseconds(20)));
                }
            }
            int[] Column(int reel) => new[] { engine.GetStopedIconIndex(reel, 0), engine.GetStopedIconIndex(reel, 1), engine.GetStopedIconIndex(reel, 2) };

            // Starts each symbol from the bottom line (2) up to the top (0), on both reels: six
            // entities in all.
            for (var reel = 0; reel < 2; reel++)
                for (var line = 2; line >= 0; line--)
                    engine.StartEntity(reel, line, new Vector2D(0, 1000), 5);
            Frames(100);
            // Every started symbol reports acceleration, and none stops until it is told where to
            // stop.
            Assert.Equal(6, accelerated);
            Assert.Equal(0, stopped);

            // The target index for each reel, from top line to bottom line.
            var answer = new[] { new[] { 7, 8, 1 }, new[] { 3, 2, 1 } };
            for (var reel = 0; reel < 2; reel++)
                for (var line = 2; line >= 0; line--)
                    engine.StopEntity(reel, line, answer[reel][line]);
            Frames(100);
            Assert.Equal(6, stopped);
            Assert.Equal(answer[0], Column(0));
            Assert.Equal(answer[1], Column(1));

            // Reel 0's bottom symbol explodes: the two above fall one row, a new one falls into the top row.
            var exploded = engine.GetStopedEntity(0, 2);
            var middle = engine.GetStopedEntity(0, 1);
            var top = engine.GetStopedEntity(0, 0);
            engine.HideEntity(exploded);
            Frames(1);
            var next = new[] { 5, 7, 8 };
            for (var line = 2; line >= 0; line--)
            {
                enumerator.SetWinIndex(0, line, next[line]);
                engine.MoveEntityTo(line == 2 ? middle : line == 1 ? top : exploded, line, new Vector2D(0, 1000));
            }
            Frames(100);
            // Six stops from the first fall plus three from the refill make nine.
            Assert.Equal(9, stopped);
            Assert.Equal(next, Column(0));
            Assert.Same(middle, engine.GetStopedEntity(0, 2));
            // The hidden entity is the one now at the top, which shows the refill reuses it
            // instead of making a new one.
            Assert.Same(exploded, engine.GetStopedEntity(0, 0));
        }
    }
}
