/*
 * Adapts the shared wheel base to the Slot451 config. It builds one wheel sector per configured
 * sector index, a left-direction sector detector, and default wheel states. Start turns an icon id
 * into the target sector by matching the config's SectorIndex against each sector's ContentType.
 * WinSectorAsync turns the same icon id into a server id, then into a scene node, and posts a
 * "win" event to that node. WheelScene has to be assigned before the base builds its sectors or
 * reads the transform.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Slot.Wheel;
using ZALVETIA.Machines.Slot.Wheel.SectorContent;
using ZALVETIA.Machines.Slot.Wheel.WheelStates.Builder;
using Evtero;
using Evtero.Ext;
using Evtero.Models;
using Evtero.Scene.V3;
using Slots.Common.Helpers;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.Wheel
{
	public class Slot451WheelControllerFacade : WheelControllerFacadeBase
	{
		private const int DefaultSectorCount = 1;
		private readonly Slot451WheelConfig _wheelConfig;
		public AbstractNode WheelScene { get; set; }

		private IDictionary<int, ControlNode> _sectorNodeByServerId = new Dictionary<int, ControlNode>();

		public Slot451WheelControllerFacade(Slot451WheelConfig wheelConfig, IFramePulse framePulse,
			int startSectorIndex = 0, WheelSegmentType segmentType = WheelSegmentType.Unique)
			: base(framePulse, new NullSectorChangedSoundHandler(), startSectorIndex, segmentType)
		{
			_wheelConfig = wheelConfig;
		}

		/// <summary>
		/// First throws if no config sector has this icon id. For icon 62 it picks SectorIndex 1,
		/// not 5, and then the wheel sector whose ContentType is 1.
		/// </summary>
		public void Start(int iconId)
		{
			Start(Sectors.First(i =>
				i.Content.ContentType == _wheelConfig.JackpotWheelSectors.First(s => s.IconId == iconId).SectorIndex));
		}

		protected override TransformModel GetWheelTransform() => WheelScene.TransformModel;

		protected override IReadOnlyList<IWheelSector> CreateSectors()
		{
			var builder = new LeftCellWheelSectorBuilder();
			// Each sector's content uses its SectorIndex as the content type and a value of 0.
			// ToDictionary throws if two config entries share a SectorIndex.
			var allSectors = _wheelConfig.JackpotWheelSectors.ToDictionary(i => i.SectorIndex,
				j => new WheelSectorContent(j.SectorIndex, 0L));
			foreach (var item in _wheelConfig.JackpotWheelSectors)
			{
				// Only the first sector with a given server id keeps its node. Server id 6 maps to
				// item_1, so a win for icon 62 always plays on item_1.
				if (!_sectorNodeByServerId.ContainsKey(item.ServerId))
				{
					_sectorNodeByServerId.Add(item.ServerId,
						WheelScene.FindById<ControlNode>($"item_{item.SectorIndex}"));
				}

				// Sectors are added in config order, one slot each, so the wheel layout follows
				// the JackpotWheelSectors order.
				builder.AddSector(DefaultSectorCount, allSectors[item.SectorIndex]);
			}

			return builder.Build();
		}

		public Task WinSectorAsync(int iconId, CancellationToken token)
		{
			// Example: icon 62 gives server id 6 through the lookup, then the node item_1. An icon
			// id missing from either dictionary throws KeyNotFoundException.
			return _sectorNodeByServerId[_wheelConfig.IconIdByServerId[iconId]]
				.PostStateMachineEventAsync("win", token)
				.WithCancellation(token);
		}

		protected override IReadOnlyList<IWheelState> CreateStates()
		{
			return new DefaultWheelStateBuilder<Slot451WheelConfig>().Build(_wheelConfig);
		}

		protected override ISectorDetector CreateSectorDetector()
		{
			return new LeftDirectionSectorDetector();
		}
	}
}
