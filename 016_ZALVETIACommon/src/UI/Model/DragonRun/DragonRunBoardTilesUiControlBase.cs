/*
 * Holds the ordered list of spot nodes that subclasses fill. It exposes each spot's first
 * TileUiControl child by position, either through an indexer or through a freshly built Tiles
 * list, and offers a helper that gives every spot draw order 1.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Common.UI.Model.DragonRun.Tiles;
using Evtero.Components;
using Evtero.Ext;
using Evtero.Scene.V3;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.Model.DragonRun
{
	public abstract class DragonRunBoardTilesUiControlBase : UiControl
	{
		/// <summary>
		/// Builds a new list on every read, with one entry per spot in Spots order, so adding to or
		/// removing from it does not change Spots.
		/// </summary>
		public IList<TileUiControl> Tiles => Spots.Select(s => s.GetFirstChild<TileUiControl>()).ToList();

		protected IList<ControlNode> Spots = new List<ControlNode>();

		protected DragonRunBoardTilesUiControlBase(AbstractNode rootNode) : base(rootNode)
		{
		}

		/// <summary>
		/// The key is a zero-based position in Spots, from 0 to Spots.Count - 1; both the getter
		/// and the setter work on that one spot's children.
		/// </summary>
		public TileUiControl this[int key]
		{
			get
			{
				return Spots[key].GetFirstChild<TileUiControl>();
			}
			set
			{
				Spots[key].SetSingleChild(value);
			}
		}

		protected void SetSpotDrawOrder()
		{
			for (int i = 0, iMax = Spots.Count; i < iMax; ++i)
			{
				Spots[i].DrawOrder = 1;
			}
		}
	}
}
