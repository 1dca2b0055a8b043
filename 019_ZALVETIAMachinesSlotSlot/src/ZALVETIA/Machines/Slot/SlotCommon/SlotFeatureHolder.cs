using System;
using System.Collections.Generic;
using ContentSystem.Scenes;
using Slots.Common.Machines;
using Evtero;
using Evtero.Actions.Interval;
using Evtero.Components;
using Evtero.Ext;
using ReelsEngine.V2ToV3Migration;
using ZALVETIA.Machines.Shared;

namespace ZALVETIA.Machines.Slot.SlotCommon
{
    /// <summary>
    /// A feature's character over the reels: its scene loaded from its file, put on the game's scene at a position
    /// and sent to a state; it tells when that state's animation begins and when it is done.
    /// </summary>
    public class SlotFeatureHolder : IDisposable
    {
        private readonly GameComponent _scene;

        private AbstractIntervalAction _animation;

        /// <summary>The character's scene.</summary>
        public GameComponent Holder { get; private set; }

        public event Action<GameComponent> OnAnimStart;

        public event Action<GameComponent> OnAnimDone;

        public SlotFeatureHolder(string path, GameComponent scene, IResourceFactory resourceFactory, SceneVersion sceneVersion)
        {
            _scene = scene;
            Holder = Utils.Load(resourceFactory, path, sceneVersion);
        }

        /// <summary>Where the symbol first stands in the view, read row by row: (row, reel), or (-1, -1) when it is absent.</summary>
        public static Tuple<int, int> FindSpecialSymbol(List<List<int>> viewReels, int symbol)
        {
            for (var row = 0; row < viewReels.Count; row++)
            {
                var reel = viewReels[row].IndexOf(symbol);
                if (reel >= 0)
                {
                    return Tuple.Create(row, reel);
                }
            }
            return Tuple.Create(-1, -1);
        }

        /// <summary>The character put on the scene at the position and sent to the state, whose animation it reports.</summary>
        public void Start(Vector2D position, string state)
        {
            Holder.GetTransformModel().Position = position;
            _scene.AddChild(Holder);
            Holder.GetStateMachine().Start();
            _animation = Holder.GetAnimation(state);
            _animation.Beginning += AnimationBeginning;
            _animation.Done += AnimationDone;
            Holder.PostStateMachineEventAsync(state);
        }

        /// <summary>The character taken off the scene (kept until it is disposed).</summary>
        public void Hide()
        {
            _scene.RemoveChild(Holder, ComponentRemoveMode.Remove);
        }

        public void Dispose()
        {
            if (_animation != null)
            {
                _animation.Beginning -= AnimationBeginning;
                _animation.Done -= AnimationDone;
                _animation = null;
            }
            Holder.RemoveFromParentAndDispose();
        }

        private void AnimationBeginning()
        {
            OnAnimStart?.Invoke(Holder);
        }

        private void AnimationDone()
        {
            OnAnimDone?.Invoke(Holder);
        }
    }
}
