/*
 * Assembles one concrete bonus wheel by supplying the parts its base facade asks for: the
 * transform of the scene object named by the name convention, sectors built from the sector list,
 * states built from the wheel config, and a sector detector for right-direction rotation. The
 * constructor hands the base a sound handler bound to the scene's "spin_sound" object with the
 * "play" and "default" values, plus a zero. It stores the config, scene, convention and sector
 * list in fields that the overridden creation methods read later.
 */
namespace ZALVETIA.Machines.Minigame.Minigame.MiniGame190
{
    using ZALVETIA.Machines.Shared.Slot.Wheel;
    using ZALVETIA.Machines.Slot.Wheel;
    using ZALVETIA.Machines.Slot.Wheel.SectorContent;
    using ZALVETIA.Machines.Slot.Wheel.WheelStates.Builder;
    using System.Collections.Generic;
    using System.Linq;
    using ZALVETIA.Machines.Slot.SlotCommon.Slot190;
    using Evtero;
    using Evtero.Components;
    using Evtero.Ext;
    using Evtero.Models;
    using ReelsEngine.V2ToV3Migration;

    /// <summary>
    /// Класс колеса для сложных конфигураций: нестандартная скорость, отличие в позициях рядом лежащих секторов и т.п.
    /// </summary>
    public class Minigame190WheelControllerFacade : WheelControllerFacadeBase
    {
        /// <summary>
        /// Конфигурация сектора.
        /// </summary>
        private readonly IList<Slot190WheelSectorItem> _sectorConfig;

        /// <summary>
        /// Конфигурация колеса.
        /// </summary>
        private readonly WheelConfig _config;

        /// <summary>
        /// Родительский объект.
        /// </summary>
        private readonly GameComponent _scene;

        /// <summary>
        /// Соглашение по именам колеса.
        /// </summary>
        private readonly IWheelNameConvention _nameConvention;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Minigame190WheelControllerFacade"/>.
        /// </summary>
        /// <param name="framePulse">Пульс фремов.</param>
        /// <param name="config">Конфигурация колеса.</param>
        /// <param name="scene">Родительский объект.</param>
        /// <param name="nameConvention">Соглашение по именам колеса.</param>
        /// <param name="sectorConfig">Конфигурация сектора.</param>
        public Minigame190WheelControllerFacade(
            IFramePulse framePulse,
            WheelConfig config,
            GameComponent scene,
            IWheelNameConvention nameConvention,
            IList<Slot190WheelSectorItem> sectorConfig) :
            base(
                framePulse,
                new SectorChangedSoundHandler(
                    scene.FindById("spin_sound"),
                    "play",
                    "default"),
                0)
        {
            _sectorConfig = sectorConfig;
            _config = config;
            _scene = scene;
            _nameConvention = nameConvention;
        }

        /// <inheritdoc/>
        protected override TransformModel GetWheelTransform()
        {
            // The wheel's transform is read from the scene child whose id equals the convention's
            // WheelName.
            return _scene.FindById<GameComponent>(_nameConvention.WheelName).GetTransformModel();
        }

        /// <inheritdoc/>
        protected override IReadOnlyList<IWheelSector> CreateSectors()
        {
            var sectorBuilder = new RightCellWheelSectorBuilder();
            // Sectors are grouped by jackpot id so that every sector with the same id shares one
            // content object created with a zero amount; for ids 1, 2, 1 this gives two objects,
            // and the first and third sectors point to the same one.
            var sectorContentConfig = _sectorConfig
                .GroupBy(i => i.JackpotId)
                .ToDictionary(
                    k => k.Key,
                    v => new WheelSectorContent(v.Key, 0L));

            // Sectors are added in list order, and each spans its CellCount cells. The dictionary
            // lookup finds every id because the keys come from this same list.
            foreach (var sectorItem in _sectorConfig)
            {
                sectorBuilder.AddSector(
                    sectorItem.CellCount,
                    sectorContentConfig[sectorItem.JackpotId]);
            }

            return sectorBuilder.Build();
        }

        /// <inheritdoc/>
        protected override IReadOnlyList<IWheelState> CreateStates()
        {
            // All wheel states come from the wheel config through the default state builder.
            return new DefaultWheelStateBuilder<IWheelConfig>().Build(_config);
        }

        /// <inheritdoc/>
        protected override ISectorDetector CreateSectorDetector()
        {
            return new RightDirectionSectorDetector();
        }
    }
}
