/*
 * Starts the app through ActivityThread.Main, which launches ClearActivity, and checks two things
 * on the running platform. First, the game's frame reaches the screen. Second, a fourth finger's
 * touch reaches the touch panel. ClearActivity builds a game with one ClearComponent that fills
 * each frame with a single colour, so a captured pixel tells whether drawing happened.
 */
using System;
using System.IO;
using Android.App;
using Evtero;
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Platform;
using Evtero.Platform.Android;
using SkiaSharp;

namespace Android.Tests
{
    public class StartTests
    {
        /// <summary>The activity that AndroidManifest.xml names: 041's activity and platform with a game that clears the frame.</summary>
        public sealed class ClearActivity : AndroidActivity
        {
            public override AndroidPlatformOptions CreatePlatformOptions() => new AndroidPlatformOptions();

            public override Game CreateGame(IPlatform platform)
            {
                var game = new Game(platform);
                game.AddChild(new ClearComponent(game));
                return game;
            }
        }

        private sealed class ClearComponent : GameComponent
        {
            public ClearComponent(Game game) : base(game) { }

            public override void Draw(RenderContext renderContext) => renderContext.DeviceContext.Clear(new Color(0, 128, 255, 255));
        }

        [Fact]
        public void HostStartsTheManifestsActivityAndItsGameFrameIsCaptured()
        {
            var activity = ActivityThread.Main();
            // A unique name under the temp folder keeps runs apart; the finally block deletes the
            // file.
            var png = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N") + ".png");
            try
            {
                SKColor pixel = default;
                // Captures are repeated, at most 100 times, until the centre pixel shows the clear
                // colour, since early captures can come before the game has drawn.
                for (var frame = 0; frame < 100 && pixel != new SKColor(0, 128, 255, 255); frame++)
                {
                    Assert.True(ActivityThread.Screencap(png, TimeSpan.FromSeconds(30)));
                    using var shot = SKBitmap.Decode(png);
                    Assert.Equal((1920, 1080), (shot.Width, shot.Height));
                    // (960, 540) is the centre of the 1920x1080 capture checked above.
                    pixel = shot.GetPixel(960, 540);
                }
                Assert.Equal(new SKColor(0, 128, 255, 255), pixel);
            }
            finally
            {
                activity.Finish();
                File.Delete(png);
            }
        }

        [Fact]
        public void FourthFingerDownReachesTheTouchPanel()
        {
            var activity = (AndroidActivity)ActivityThread.Main();
            try
            {
                using var down = new System.Threading.ManualResetEventSlim();
                // The touch panel appears only after the activity starts, so the handler can't be
                // attached until it exists; the spin waits up to 30 seconds.
                Assert.True(System.Threading.SpinWait.SpinUntil(() => activity.Platform.TouchPanel != null, TimeSpan.FromSeconds(30)));
                activity.Platform.TouchPanel.Down += touch => { if (touch.TouchId == 3) down.Set(); };
                // A pointer-down event carrying four pointers, ids 0 to 3, is handed to the
                // activity; the wait below passes once the panel's Down fires for id 3.
                activity.OnTouchEvent(Views.MotionEvent.Obtain(0, Views.MotionEventActions.PointerDown, 3,
                    new[] { 0, 1, 2, 3 }, new float[] { 10, 20, 30, 40 }, new float[] { 10, 20, 30, 40 }, null));
                Assert.True(down.Wait(TimeSpan.FromSeconds(30)));
            }
            finally
            {
                activity.Finish();
            }
        }
    }
}
