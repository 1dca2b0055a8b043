/*
 * Sets up the layout and symbol sets: four rows, icons 12 and 13 as both super symbols and wild
 * icons, and low icons 5 through 11, since Enumerable.Range(5, 7) yields seven values starting at
 * 5. The icon enumerator is then built from these settings, so the constructor must have filled
 * them first.
 */
using System.Collections.Generic;
using System.Linq;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ZALVETIA.Machines.Shared;
using ZALVETIA.Machines.Slot.SlotCommon;
using ContentSystem.Scenes;

namespace ZALVETIA.Machines.Slot.Slot.Slot94
{
	internal class CabaretRougeSlotParams : SymbolIconsSlotParams
	{
		public CabaretRougeSlotParams() : base()
		{
			SlotRows = 4;
			SuperSymbols = new List<Symbol> { new Symbol(12, 4, 1), new Symbol(13, 4, 1) };
			WildIcons = new List<IconDescr> { new IconDescr(12, 4), new IconDescr(13, 4) };	
			LowIcons = Enumerable.Range(5, 7).ToList();
			SceneVersion = SceneVersion.V2;
		}

		public override IIconEnumerator CreateIconEnumerator()
		{
			return new CabaretRougeEnumerator(SlotColumns, 
			                                  SlotRows, 
			                                  SuperSymbols, 
			                                  CorrectionFunc);
		}
	}
}
