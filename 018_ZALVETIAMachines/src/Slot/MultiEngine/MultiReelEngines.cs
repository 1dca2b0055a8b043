using System;
using System.Collections.Generic;
using Evtero;
using ReelsEngine;
using ZALVETIA.Machines.Shared.Slot.Common.Environment;
using ZALVETIA.Machines.Shared.Slot.MultiEngine;

namespace ZALVETIA.Machines.Slot.MultiEngine
{
    /// <summary>
    /// The reel engines of a multi-engine slot, in the engines' order: the one that plays now, a reel's stop told
    /// with its engine, each engine updated with the frame. Let go, it no longer listens to the engines (their owner disposes them).
    /// </summary>
    public class MultiReelEngines : IMultiReelEngine, IUpdatable, IDisposable
    {
        private readonly List<Action<int>> _reelStoppedHandlers = new List<Action<int>>();

        public MultiReelEngines(List<ZALVETIA.Machines.Core.ReelEngine> reelEngines)
        {
            ReelEngines = reelEngines;
            for (var i = 0; i < reelEngines.Count; i++)
            {
                var info = new EngineInfo(i, reelEngines[i]);
                Action<int> handler = reel => ReelStopped?.Invoke(info, reel);
                reelEngines[i].ReelStoped += handler;
                _reelStoppedHandlers.Add(handler);
            }
        }

        /// <summary>A reel of an engine stopped: the engine, the reel's index.</summary>
        public event Action<EngineInfo, int> ReelStopped;

        public List<ZALVETIA.Machines.Core.ReelEngine> ReelEngines { get; }

        public int EnginesCount => ReelEngines.Count;

        public int ActiveEngineIndex { get; set; }

        public int GetActiveEngineIndex()
        {
            return ActiveEngineIndex;
        }

        public void Update(GameTime gameTime)
        {
            foreach (var engine in ReelEngines)
            {
                engine.Update(gameTime);
            }
        }

        public void Dispose()
        {
            for (var i = 0; i < ReelEngines.Count; i++)
            {
                ReelEngines[i].ReelStoped -= _reelStoppedHandlers[i];
            }
        }
    }
}
