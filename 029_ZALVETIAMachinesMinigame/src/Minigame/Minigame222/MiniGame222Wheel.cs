/*
 * Supplies a base wheel controller with the pieces it asks for: the wheel's transform from the
 * scene, the sectors, states built from config, and a sector detector. The protected overrides are
 * factory hooks that the base class calls. The sectors passed to the constructor are handed back
 * unchanged. UpdateWheelContent later rewrites each sector's displayed content by position.
 */
using ZALVETIA.Machines.Slot.Wheel;
using ZALVETIA.Machines.Slot.Wheel.SectorContent;
using System;
using System.Collections.Generic;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222;
using ZALVETIA.Machines.Shared.Slot.SlotCommon.Slot222.Config;
using Evtero.Scene.V3;
using Slots.Common.API.Model.Machine;

namespace ZALVETIA.Machines.Minigame.Minigame.Minigame222
{
    public class MiniGame222BonusLevelResponse : BonusLevelResponse
    {
        /// <summary>
        /// One entry per wheel sector, pairing a value with a prize type.
        /// </summary>
        public IList<Wheel222Sector> WheelStates { get; set; }
    }

    public class Wheel222Sector
    {
        public double Value { get; set; }
        public PrizeType Type { get; set; }
    }

    public class MiniGame222WheelControllerFacade : WheelControllerFacadeBase
    {
        private readonly Slot222Config _config;
        private readonly IReadOnlyList<IWheelSector> _sectors;
        private readonly AbstractNode _wheelScene;
        private readonly IWheelNameConvention _nameConvention;

        public MiniGame222WheelControllerFacade(Evtero.IFramePulse framePulse,
            Slot222Config config,
            AbstractNode wheelScene,
            IWheelNameConvention nameConvention,
            IWheelSectorChangedSoundHandler sectorChangedSoundHandler,
            IReadOnlyList<IWheelSector> sectors,
            int sectorStartIndex)
        : base(framePulse, sectorChangedSoundHandler, sectorStartIndex)
        {
            _nameConvention = nameConvention;
            _wheelScene = wheelScene;
            _config = config;
            _sectors = sectors;
        }

        protected override Evtero.Models.TransformModel GetWheelTransform()
        {
            // Looks up the node named by the name convention on each call; the wheel node must
            // exist in the scene.
            return _wheelScene.FindById<AbstractNode>(_nameConvention.WheelName).TransformModel;
        }

        protected override IReadOnlyList<IWheelSector> CreateSectors()
        {
            return _sectors;
        }

        protected override IReadOnlyList<IWheelState> CreateStates()
        {
            // Builds a fresh state list from BonusWheelConfig each time the base class asks.
            return new Slot222WheelStateBuilder().Build(_config.BonusWheelConfig);
        }

        protected override ISectorDetector CreateSectorDetector()
        {
            // Sectors are detected for leftward rotation.
            return new LeftDirectionSectorDetector();
        }

        /// <summary>
        /// Both lists are indexed by sector position and must be at least as long as the sector
        /// list; extra entries are ignored.
        /// </summary>
        public void UpdateWheelContent(IList<int> contentTypes, IList<long> winamounts)
        {
            for (int i = 0; i < WheelController.Sectors.Count; i++)
            {
                IWheelSectorContent content = WheelController.Sectors[i].Content;
                content.ContentType = contentTypes[i];
                content.WinAmount = winamounts[i];
            }
        }
    }
}
