/*
 * Drives the wheel's rotation and its scene. It builds one sector per configured wedge and keeps
 * the wheel in an idle spin until StopRotating supplies the server's won wedge, then plays the win
 * state on that wedge's node. WheelScene must be set before Initialize is called. Initialize fills
 * each coin wedge's label with its prize scaled by the current bet, taking wedges from the latest
 * spin response or, before any spin, from the start-game response. While the wheel turns, a tick
 * sound plays about every 30 degrees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Scene;
using Slots.Common.Utils;
using ZALVETIA.Machines.Shared.Slot.Wheel.Sector;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Config;
using ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus.Models;
using Evtero;
using Evtero.Ext;
using Evtero.Models;
using Evtero.Scene.V3;
using Slots.Common.Helpers;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Slot.Wheel;
using ZALVETIA.Machines.Slot.Wheel.SectorContent;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.Providers;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.WheelBonus
{
    public class Slot421WheelControllerFacade : WheelControllerFacadeBase
    {
        /// <summary>
        /// Assigned by the bonus processor before Initialize; every scene lookup below goes through
        /// it.
        /// </summary>
        public AbstractNode WheelScene;
        private const string WheelId = "wheel";
        private const string WedgeIdPattern = "item_{0}";
        private const string CoinTextIdPattern = "coin_text_{0}";
        private const string WheelTickSoundId = "soundWheel_spinning";
        private const int CellCount = 1;
        private const int AngleThreshold = 30;
        /// <summary>
        /// Angle at which the last tick sound played, truncated to an integer.
        /// </summary>
        private int _previousAngle;

        private readonly Slot421WheelConfig _wheelConfig;
        private IList<Slot421WheelWedgeModel> _prizes;
        private readonly IResponseProvider<Slot421MaasStartGameModel> _startGameResponseProvider;
        private readonly IResponseProvider<Slot421MaasSpinModel> _responseProvider;
        private readonly ISlot421BetProvider _betProvider;

        /// <summary>
        /// Resolved on the first tick, so the slot scene is searched only when the sound is first
        /// needed.
        /// </summary>
        private readonly Lazy<ControlNode> _wheelClickSound;
        private DynamicWheelSector _idleSector;
        private Slot421WheelStateBuilder _stateBuilder;

        public Slot421WheelControllerFacade(Slot421WheelConfig wheelConfig,
            IFramePulse framePulse,
            IResponseProvider<Slot421MaasStartGameModel> startGameResponseProvider,
            IResponseProvider<Slot421MaasSpinModel> responseProvider,
            ISlot421BetProvider betProvider,
            ISlotSceneProvider sceneProvider,
            int startSectorIndex = 0,
            WheelSegmentType segmentType = WheelSegmentType.Left)
            : base(framePulse, new NullSectorChangedSoundHandler(), startSectorIndex, segmentType)
        {
            _wheelConfig = wheelConfig;
            _startGameResponseProvider = startGameResponseProvider;
            _responseProvider = responseProvider;
            _betProvider = betProvider;
            _wheelClickSound = new Lazy<ControlNode>(() => sceneProvider.SlotScene.FindById<ControlNode>(WheelTickSoundId));
        }
        
        /// <summary>
        /// _idleSector is built from Sectors, so it is created after base initialization; wedge
        /// labels are written last.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            _idleSector = new DynamicWheelSector(Sectors);
            SetWedgesData();
        }

        protected override TransformModel GetWheelTransform()
        {
            return WheelScene.FindById<ContainerNode>(WheelId).TransformModel;
        }

        /// <summary>
        /// Builds one sector per configured wedge, each with one cell and zero content, so only the
        /// number and order of sectors matter here. A sector's index matches its entry's index in
        /// WheelSectors.
        /// </summary>
        protected override IReadOnlyList<IWheelSector> CreateSectors()
        {
            var builder = new RightCellWheelSectorBuilder();
            _wheelConfig.WheelSectors.ForEach(w =>
            {
                builder.AddSector(CellCount, new WheelSectorContent(0, 0));
            });

            return builder.Build();
        }

        /// <summary>
        /// Keeps the builder so StopRotating can reach its IdleState later.
        /// </summary>
        protected override IReadOnlyList<IWheelState> CreateStates()
        {
            _stateBuilder = new Slot421WheelStateBuilder();
            return _stateBuilder.Build(_wheelConfig);
        }

        protected override ISectorDetector CreateSectorDetector()
        {
            return new RightDirectionSectorDetector();
        }

        /// <summary>
        /// Ticks when the angle falls below the last tick angle, and otherwise every 30 degrees of
        /// progress. Example: with the last tick at 0, the angles 20, 31, 50 and 62 tick at 31 and
        /// 62; 350 followed by 5 ticks at 5.
        /// </summary>
        protected override void OnAngleChanged(float angle)
        {
            base.OnAngleChanged(angle);
            if (_previousAngle > angle)
            {
                _previousAngle = (int)angle;
                PlayTickSound();
            }

            if (angle - _previousAngle >= AngleThreshold)
            {
                _previousAngle = (int)angle;
                PlayTickSound();
            }
        }

        public void StartIdleRotating()
        {
            Start(_idleSector);
        }
        
        /// <summary>
        /// Maps the server's wedge id to its position in WheelSectors, points the idle sector at
        /// it, then completes the idle state. Example: ServerIds [4, 7, 2] with winSector 7 give
        /// index 1.
        /// </summary>
        public void StopRotating(int winSector)
        {
            var sectorIndex = _wheelConfig.WheelSectors.FirstIndexOf(s => s.ServerId == winSector);
            _idleSector.SetSector(sectorIndex);
            _stateBuilder.IdleState.Complete();
        }

        /// <summary>
        /// Looks up the node "item_{winId}", awaits its "win" event and then posts "static". A
        /// missing scene or node returns at once, and any exception, cancellation included, is
        /// swallowed so the bonus flow goes on.
        /// </summary>
        public async Task WinSectorAsync(int winId, CancellationToken token)
        {
            try
            {
                var sectorNode = WheelScene?.FindById<ControlNode>(string.Format(WedgeIdPattern, winId));
                if (sectorNode == null)
                {
                    return;
                }

                await sectorNode.PostStateMachineEventAsync("win", token).WithCancellation(token);
                sectorNode.PostStateMachineEvent("static");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each configured ServerId must appear among the wedges, and wedge ids must be unique, or
        /// building or reading the dictionary throws. Only coin prizes get a label, and only when a
        /// "coin_text_{id}" node exists.
        /// </summary>
        private void SetWedgesData()
        {
            _prizes = _responseProvider.Current?.Wheel?.Wedges ?? _startGameResponseProvider.Current.Wheel.Wedges;
            var prizes = _prizes.ToDictionary(i => i.WedgeId, i => i.Prize);
            foreach (var sector in _wheelConfig.WheelSectors)
            {
                if (prizes[sector.ServerId].PrizeType == Slot421PrizeTypeEnum.Coins)
                {
                    var text = GetTextNode(sector.ServerId);
                    if (text != null)
                    {
                        text.TextRenderer.Text = GetPrize(prizes[sector.ServerId].Value);
                    }
                }
            }
        }

        /// <summary>
        /// Scales the wedge value by the current bet. For example, 5 with a bet of 200 gives 1000
        /// before it is shortened for display.
        /// </summary>
        private string GetPrize(double prize)
        {
            return (prize * _betProvider.GetBetValue()).ToShortenedString(3, 1, "#.#");
        }

        private AbstractTextRendererNode GetTextNode(int id)
        {
            return WheelScene.FindById<AbstractTextRendererNode>(string.Format(CoinTextIdPattern, id));
        }
        
        /// <summary>
        /// Posting "stop" before "play" restarts the sound node's state machine on every tick.
        /// </summary>
        private void PlayTickSound()
        {
            var wheelClickSound = _wheelClickSound?.Value;
            wheelClickSound?.PostStateMachineEvent("stop");
            wheelClickSound?.PostStateMachineEvent("play");
        }
    }
}
