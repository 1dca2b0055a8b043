/*
 * Checks that three wheel facades spin a node's angle, one fixed 16-unit pulse at a time, and come
 * to rest on the sector they are told. Each test builds a small node tree, a config and sectors
 * (or items the facade turns into sectors), then calls Initialize. It drives a ManualFramePulse by
 * hand until WheelStopped fires and compares the stop sector and final angle. The 222 and 190
 * wheels go through the shared Spin helper with Start. The 421 wheel is driven through
 * StartIdleRotating and then StopRotating with a server wedge id.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero;
using Evtero.Components;
using Evtero.Scene.V3;
using Newtonsoft.Json.Linq;
using ZALVETIA.Machines.Minigame.Minigame.MiniGame190;
using ZALVETIA.Machines.Minigame.Minigame.Minigame222;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222.Config;
using ZALVETIA.Machines.Shared.Slot.Wheel;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Models;
using ZALVETIA.Machines.Slot.SlotCommon.Slot190;
using ZALVETIA.Machines.Slot.Wheel;
using ZALVETIA.Machines.Slot.Wheel.SectorContent;

namespace Machines.Tests
{
    /// <summary>The wheel games' wheels as the games put them together: each spins on the frame pulse onto the sector it is told.</summary>
    public class WheelControllerFacadeTests : CheckedHosts
    {
        [Fact]
        public void Slot222sPointerTurnsLeftThroughItsStatesOntoTheSectorItIsTold()
        {
            using var host = new MiniGameHost();
            var wheel = new ContainerNode(host.Game) { Id = "wheel" };
            var arrow = new ContainerNode(host.Game) { Id = "arrow_1" };
            wheel.AddChild(arrow);
            var config = new Slot222Config();
            // Direction Left is the case under test; the durations and speed set how long the spin
            // runs before it settles.
            config.Load(JObject.Parse("{BonusWheelConfig: {AccelerateDuration: 400, RotationDuration: 600, RotationsPerSecond: 1.5, Direction: 'Left'}}"));
            var builder = new LeftCellWheelSectorBuilder();
            // Thirty-six sectors of equal weight 1f; the contents differ only so that distinct
            // sectors can be told apart.
            for (var i = 0; i < 36; i++)
            {
                builder.AddSector(1f, new WheelSectorContent(i % 4, i * 10));
            }
            var sectors = builder.Build();
            var pulse = new ManualFramePulse();
            // The trailing 5 is the sector the wheel starts on, as the assertion after Initialize
            // confirms.
            var facade = new MiniGame222WheelControllerFacade(pulse, config, wheel, new Slot222WheelNameConvention(1),
                new NullSectorChangedSoundHandler(), sectors, 5);
            facade.Initialize();
            Assert.Same(sectors[5], facade.WheelController.CurrentSector);

            var angles = new List<float>();
            // The arrow's angle is sampled after every pulse so the direction and total turn can
            // be checked afterwards.
            var stopped = Spin(facade, sectors[20], pulse, () => angles.Add(arrow.TransformModel.Angle));

            Assert.Same(sectors[20], stopped);
            Assert.Same(sectors[20], facade.WheelController.CurrentSector);
            // This wheel rests with the arrow on the middle of the chosen segment, not on its
            // start.
            Assert.Equal(sectors[20].Segment.MiddleAngle, arrow.TransformModel.Angle, 0.01f);
            // Left: the angle falls (mod 360) all the way; the spin turns more than a whole turn.
            var turned = angles.Zip(angles.Skip(1), (a, b) => WheelUtils.GetDistance(b, a)).ToList();
            // A step under 180 degrees in the distance measure means no frame moved the other way
            // or jumped a half turn.
            Assert.All(turned, step => Assert.True(step < 180f));
            Assert.True(turned.Sum() > 360f);
            facade.Dispose();
        }

        [Fact]
        public void Slot190sWheelTurnsRightOnTheDefaultStatesOntoASectorOfItsCells()
        {
            using var host = new MiniGameHost();
            var scene = new ContainerNode(host.Game) { Id = "root" };
            var wheel = new ContainerNode(host.Game) { Id = "wheel" };
            scene.AddChild(wheel);
            var config = new WheelConfig { StartDuration = 300, RotationDuration = 500, StopDuration = 700, RotationFrequency = 1f, StopDistance = 1f };
            // With JackpotId = i % 3, items 0 and 3 share id 0 and so share one content object, as
            // checked below.
            var items = new[] { 2, 1, 3, 1, 2, 3 }.Select((cells, i) => new Slot190WheelSectorItem { JackpotId = i % 3, CellCount = cells }).ToList();
            var pulse = new ManualFramePulse();
            var facade = new Minigame190WheelControllerFacade(pulse, config, scene, new Slot190WheelNameConvention(), items);
            facade.Initialize();
            var sectors = facade.Sectors;
            // Twelve cells of 30 degrees, laid to the right in the config's order; one content a jackpot.
            Assert.Equal(new[] { 0f, 60f, 90f, 180f, 210f, 270f }, sectors.Select(s => s.Segment.StartAngle));
            Assert.Same(sectors[0].Content, sectors[3].Content);

            var passed = 0;
            // Each sector crossed raises SectorChanged once, so the counter measures how far the
            // wheel actually travelled.
            facade.WheelController.SectorChanged += s => passed++;
            var stopped = Spin(facade, sectors[4], pulse, () => { });

            Assert.Same(sectors[4], stopped);
            // Sector 4 starts at 210 and covers two 30-degree cells, 210 to 270. Its middle is
            // therefore 240, which is where this wheel stops.
            Assert.Equal(240f, wheel.TransformModel.Angle, 0.01f);
            // At least a whole turn (the stop distance) once told: every sector passed at least once.
            Assert.True(passed >= sectors.Count);
            facade.Dispose();
        }

        [Theory]
        [InlineData(200)]
        [InlineData(2)] // told while it still speeds up to its idle turn (as a quick answer comes)
        public void Slot421sWheelIdlesUntilToldItsWedgeThenSlowsDownOntoThatWedgesStart(int framesBeforeTold)
        {
            using var host = new MiniGameHost();
            var scene = new ContainerNode(host.Game) { Id = "root" };
            var wheel = new ContainerNode(host.Game) { Id = "wheel" };
            scene.AddChild(wheel);
            // Eight sectors get server ids 10 to 17, so a wedge id maps to index id minus 10.
            var config = new Slot421WheelConfig
            {
                PreIdleAccelerateDuration = 200, IdleRotationsPerSecond = 0.5f, AccelerateDuration = 200, RotationsPerSecond = 2f,
                RotationDuration = 300, DecelerateDuration = 300, StoppingPhase1PerSecond = 1.5f, Stopping1To2Duration = 200,
                StoppingPhase2PerSecond = 1f, Stopping2To3Duration = 200, StoppingPhase3PerSecond = 0.8f,
                Stopping3ToAnticipationDuration = 200, AnticipationPerSecond = 0.5f, MinAngle = 20, MaxAngle = 40, StopDuration = 400,
                WheelSectors = Enumerable.Range(0, 8).Select(i => new Slot421WheelSectorItem { ServerId = 10 + i }).ToList(),
            };
            // The start response lists one wedge for each configured sector, all with jackpot
            // prizes, so the facade can resolve every sector from the server data.
            var start = new WritableResponseProvider<Slot421MaasStartGameModel>();
            start.PushNext(new Slot421MaasStartGameModel
            {
                Wheel = new Slot421WheelModel
                {
                    Wedges = config.WheelSectors.Select(s => new Slot421WheelWedgeModel
                        { WedgeId = s.ServerId, Prize = new Slot421WheelPrizeModel { PrizeType = Slot421PrizeTypeEnum.Jackpot } }).ToList(),
                },
            });
            var pulse = new ManualFramePulse();
            var facade = new Slot421WheelControllerFacade(config, pulse, start, new WritableResponseProvider<Slot421MaasSpinModel>(), null,
                new Scene { SlotScene = scene }) { WheelScene = scene };
            facade.Initialize();
            IWheelSector stopped = null;
            facade.WheelStopped += s => stopped = s;

            facade.StartIdleRotating();
            uint frame = 1;
            // The loop pulses frames 1 to framesBeforeTold - 1. With 2 that is a single pulse, so
            // the stop request arrives while the wheel is still accelerating.
            for (; frame < framesBeforeTold; frame++)
            {
                pulse.Pulsate(frame, 16f);
            }
            // Idling never stops on its own; the wheel keeps rotating until it is told a wedge.
            Assert.Null(stopped);
            Assert.True(facade.WheelController.IsRotating);

            // Wedge id 15 is server id 10 + 5, so the wheel should come to rest on sector index 5.
            facade.StopRotating(15);
            // The 3000-frame cap ends the loop if the wheel never stops; stopped would then stay
            // null and the index check would fail.
            for (; stopped == null && frame < 3000; frame++)
            {
                pulse.Pulsate(frame, 16f);
            }
            Assert.Equal(5, stopped.Index);
            // This wheel stops on the start angle of its wedge, unlike the 222 wheel's
            // middle-angle stop.
            Assert.Equal(facade.Sectors[5].Segment.StartAngle, wheel.TransformModel.Angle, 0.01f);
            facade.Dispose();
        }

        /// <summary>
        /// This is a bare scene provider that hands the facade the test's root node; no sound scene
        /// is set.
        /// </summary>
        private sealed class Scene : ISlotSceneProvider
        {
            public GameComponent SlotScene { get; set; }

            public GameComponent SoundScene { get; set; }
        }

        /// <summary>
        /// Spin subscribes before calling Start, so a stop raised on any pulse is caught. It pulses
        /// at most 1999 frames and returns null if WheelStopped never fires.
        /// </summary>
        private static IWheelSector Spin(WheelControllerFacadeBase facade, IWheelSector stopSector, ManualFramePulse pulse, System.Action onFrame)
        {
            IWheelSector stopped = null;
            facade.WheelStopped += s => stopped = s;
            facade.Start(stopSector);
            for (uint frame = 1; stopped == null && frame < 2000; frame++)
            {
                pulse.Pulsate(frame, 16f);
                onFrame();
            }
            // By the time WheelStopped has fired, the awaitable stop must already be complete, so
            // callers awaiting it resume without further pulses.
            Assert.True(facade.WaitStopAsync().IsCompleted);
            return stopped;
        }
    }
}
