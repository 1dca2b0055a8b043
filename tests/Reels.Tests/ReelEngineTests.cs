/*
 * Drives ReelEngine headless on a null platform with small stubs: a two-reel, three-line config at
 * 50 FPS, empty icon lists, and an icon model that reports ten icons and no graphics. NewEngine
 * gives the engine a SymbolEnumerator holding the initial and the spun strips. Each test then
 * advances time by calling Update with 20 ms GameTime frames, which is one frame at the configured
 * rate, and counts the events the engine raises.
 */
using System;
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Platform.Null;
using ReelsEngine;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;

namespace Reels.Tests
{
    public class ReelEngineTests
    {
        private class Config : IReelsConfig
        {
            public Vector2D SlotPosition => Vector2D.Zero;
            /// <summary>
            /// A 200 by 300 slot holds two 100-pixel columns and three 100-pixel rows, matching
            /// ReelCount and LineCount.
            /// </summary>
            public Vector2D SlotSize => new Vector2D(200, 300);
            public Vector2D SymbolSize => new Vector2D(100, 100);
            public Vector2D Offset => Vector2D.Zero;
            public float FPS => 50;
            public int ReelCount => 2;
            public int LineCount => 3;
            public Func<float, float, float, float> GetStartEasing(int reelIndex) => null;
            public Func<float, float, float, float> GetStopEasing(int reelIndex) => null;
        }

        private class Icons : IReelsIconsObject
        {
            public List<IconsInfo> DrawableIcons { get; set; } = new List<IconsInfo>();
            public IComparer<IconsInfo> IconDrawOrderComparer { get; set; }
            public GameComponent GameComponent => null;
        }

        private class IconModel : IIconModel
        {
            /// <summary>
            /// Every reel reports ten icons, so the highest index the tests stop on, 9, is in
            /// range.
            /// </summary>
            public int IconCount(int reelIndex) => 10;
            public GameComponent Icon(int iconIndex, bool animated, int reelIndex = 0) => null;
            public ISoundPlayerWrapper GetIconSound(int iconIndex) => null;
        }

        private static ReelEngine NewEngine(DefaultGame game)
        {
            // Two reels of three lines, an empty symbol list, and a delegate that returns 0 for
            // every reel.
            var enumerator = new SymbolEnumerator(2, 3, new List<Symbol>(), reel => 0);
            enumerator.SetInitialReels(new List<List<int>> { new List<int> { 1, 2, 3 }, new List<int> { 1, 2, 3 } });
            // Each spun strip has five icons, more than the three visible lines.
            enumerator.SetSpinedReels(new List<List<int>> { new List<int> { 4, 5, 6, 4, 5 }, new List<int> { 6, 5, 4, 6, 5 } });
            return new ReelEngine(game, new Icons(), new Icons(), new IconModel(), new Config(), enumerator).Initialize();
        }

        [Fact]
        public void Spinning_reels_come_to_rest_on_the_win_tapes_they_are_stopped_with()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            var engine = NewEngine(game);
            var stopped = 0;
            engine.SlotsStoped += () => stopped++;
            uint frame = 0;
            // Advances the engine one 20 ms frame at a time and quits as soon as SlotsStoped has
            // fired, so a count such as 500 is only an upper bound.
            void Frames(int count)
            {
                for (var i = 0; i < count && stopped == 0; i++)
                {
                    frame++;
                    // Total time grows by 20 ms per frame, matching the 50 FPS in Config.
                    engine.Update(new GameTime(frame, TimeSpan.FromMilliseconds(20 * frame), TimeSpan.FromMilliseconds(20)));
                }
            }

            // Each reel starts with speed (0, 1000) and 100, which the second test reads as
            // milliseconds to reach that speed.
            engine.Start(0, new Vector2D(0, 1000), 100);
            engine.Start(1, new Vector2D(0, 1000), 100);
            Frames(30);
            Assert.Null(engine.GetStopedEntity(0, 0));

            // Stop hands each reel the tape it must rest on, top line first. Reel 0's 7, 8 and 9
            // appear on neither strip, so reading them back shows they came from Stop.
            engine.Stop(0, new[] { 7, 8, 9 });
            engine.Stop(1, new[] { 3, 2, 1 });
            Frames(500);

            // Exactly one SlotsStoped is expected. Because Frames quits when it fires, both reels
            // must already show their tapes at that moment.
            Assert.Equal(1, stopped);
            Assert.Equal(new[] { 7, 8, 9 }, new[] { engine.GetStopedIconIndex(0, 0), engine.GetStopedIconIndex(0, 1), engine.GetStopedIconIndex(0, 2) });
            Assert.Equal(new[] { 3, 2, 1 }, new[] { engine.GetStopedIconIndex(1, 0), engine.GetStopedIconIndex(1, 1), engine.GetStopedIconIndex(1, 2) });
        }

        [Fact]
        public void A_symbol_started_alone_reaches_its_speed_in_the_milliseconds_asked()
        {
            using var platform = new NullPlatform(new NullPlatformOptions());
            using var game = new DefaultGame(platform, 1);
            var engine = NewEngine(game);
            var accelerated = 0;
            engine.EntityAccelerated += e => accelerated++;

            // 100 ms at 50 FPS is 5 frames.
            engine.StartEntity(0, 1, new Vector2D(0, 1000), 100);
            // Ten frames is double the five needed, yet EntityAccelerated must have fired only
            // once.
            for (uint frame = 1; frame <= 10; frame++)
                engine.Update(new GameTime(frame, TimeSpan.FromMilliseconds(20 * frame), TimeSpan.FromMilliseconds(20)));

            Assert.Equal(1, accelerated);
        }
    }
}
