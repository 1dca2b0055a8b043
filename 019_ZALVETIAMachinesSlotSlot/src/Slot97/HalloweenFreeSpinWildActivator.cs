/*
 * Finds the static wild scene object of each wild icon and switches it between wild and default
 * states by position. It also starts the reel animation of every stopped symbol carrying that
 * wild's id. The constructor resolves the ids, and Initialize must then run before any other call
 * because it reads the icon model. Positions are the picture indexes passed in by the panel view.
 */
using ReelsEngine;
using ReelsEngine.BaseGame;
using System;
using System.Collections.Generic;
using System.Linq;
using ReelsEngine.V2ToV3Migration;
using Evtero.Scene.V2;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot97
{
    internal class HalloweenFreeSpinWildActivator
    {
        private SceneObject[] _statickWilds;
        /// <summary>
        /// One reel id per wild icon, in the order of the wild icon list.
        /// </summary>
        private readonly int[] _wildIds;
        private GameEnvironment _gameEnvironment;

        public HalloweenFreeSpinWildActivator(List<IconDescr> wildIcons, List<ReelsEngine.Symbol> superSymbols)
        {
            _wildIds = new int[wildIcons.Count];
            for (int i = 0; i < _wildIds.Length; ++i)
            {
                // A wild that is also a super symbol uses its complex index, e.g. icon 12 found
                // among super symbols with complex index 112 is stored as 112; otherwise the plain
                // icon index is kept.
                var index = superSymbols.FindIndex(x => x.Index == wildIcons[i].IconIndex);
                if (index < 0)
                {
                    _wildIds[i] = wildIcons[i].IconIndex;
                }
                else
                {
                    _wildIds[i] = superSymbols[index].ComplexIndex;
                }
            }
        }
		
		public void Initialize(GameEnvironment gameEnvironment)
        {
            _gameEnvironment = gameEnvironment;
            // Each static wild is the first child of the icon's scene object; a child that is not
            // a SceneObject is stored as null and skipped later.
            _statickWilds = _wildIds.Select(x => _gameEnvironment.IconModel.Icon(x).GetChildren().First() as SceneObject).ToArray();
        }
		
        public void StaticToWild(int index)
        {
            // Positions past the end, or without an object, are ignored.
            if (index >= _statickWilds.Length || _statickWilds[index] == null)
            {
                return;
            }
            _statickWilds[index].PostStateMachineEvent("wild");
        }
		
        public void StaticToDefault(int index)
        {
            if (index >= _statickWilds.Length || _statickWilds[index] == null)
            {
                return;
            }
            _statickWilds[index].PostStateMachineEvent("default");
        }

        /// <summary>
        /// Missing objects are ignored, like in the single-index methods.
        /// </summary>
        public void AllToDefault()
        {
            foreach (var icon in _statickWilds)
            {
                if (icon == null)
                {
                    continue;
                }
                icon.PostStateMachineEvent("default");
            }
        }
        
        public void TransformToWild(int index)
        {
            var reels = _gameEnvironment.ReelConfig;
            // With an offset of 200 and symbols 100 high, start is 2, so rows 0 and 1 are not
            // scanned.
            var start = Convert.ToInt32(reels.Offset.Y / reels.SymbolSize.Y); // skip head lines
            for (int i = 0; i < reels.ReelCount; ++i)
            {
                for (int j = start; j < reels.LineCount; ++j)
                {
                    if (_gameEnvironment.ReelEngine.GetStopedIconIndex(i, j) == _wildIds[index])
                    {
                        var entity = _gameEnvironment.ReelEngine.GetStopedEntity(i, j);
                        if (entity != null)
                        {
                            // Each visible stopped symbol matching this wild's id is started with
                            // an empty animation name and no callback.
                            _gameEnvironment.ReelEngine.StartAnimation(entity, string.Empty, null);
                        }
                    }
                }
            }
        }
    }
}
