/*
 * Cheat area for machines with several reel engines. The constructor reads every engine's reel
 * config to get its column width and the largest symbol height. OnInitialize then puts one
 * touchable node under each engine's icon holder and wraps it so its touches carry that engine's
 * index into ProcessTouch. GetReelIndex uses that index to pick the node's transform and column
 * width, so a tap becomes a cheat for the column it hit on that engine. Dispose detaches the
 * wrappers from their nodes.
 */
using System.Collections.Generic;
using Evtero;
using Evtero.Components;
using Evtero.Events;
using Evtero.Input;
using Evtero.Models;
using Evtero.Scene.V2;
using Evtero.Scene.V2ToV3Migration;
using ReelsEngine;
using ReelsEngine.V2ToV3Migration;
using Slots.Common;
using V2SceneObject = Evtero.Scene.V2.SceneObject;

namespace ZALVETIA.Machines.Slot.CheatArea
{
    using System;
    using System.Collections.ObjectModel;
    using MultiEngine;

    internal class MultiEngineCheatArea : AbstractCheatArea
    {
        private readonly MultiEngineMachineEnvironment _multiEnvironment;
        private readonly GameComponent _reelScene;

        /// <summary>
        /// Only the width is read, as the column width. It comes from the symbol width, not the
        /// slot width.
        /// </summary>
        private readonly List<Size> _engineReelSizes;
        /// <summary>
        /// Filled during OnInitialize, so GetReelIndex works only after it.
        /// </summary>
        private readonly List<TransformModel> _engineAreas;
        /// <summary>
        /// Entry i in this list and in _engineAreas belongs to engine i, and so does entry i of
        /// _engineReelSizes and _configs.
        /// </summary>
        private readonly List<IndexedTouchWrapper> _wrappers;

        private readonly int _enginesCount;
        private readonly ReadOnlyCollection<IReelsConfig> _configs;

        /// <summary>
        /// Tags each touch from one node with its engine index before passing it on.
        /// </summary>
        private class IndexedTouchWrapper
        {
            public event Action<int, AbstractTouchEvent> Touch = (a, b) => { };

            private readonly int _index;
            private readonly SceneObject _object;

            public IndexedTouchWrapper(int index, SceneObject sceneObject)
            {
                _index = index;
                _object = sceneObject;
                _object.TouchEvent += ObjectOnTouchEvent;
            }

            private void ObjectOnTouchEvent(SceneObject sceneObject, AbstractTouchEvent abstractTouchEvent)
            {
                // Engine index first, so the handler can go straight to ProcessTouch.
                Touch(_index, abstractTouchEvent);
            }

            public void Unsubscribe()
            {
                _object.TouchEvent -= ObjectOnTouchEvent;
            }
        }

        public MultiEngineCheatArea(Game game, MultiEngineMachineEnvironment multiEnvironment, IEventAggregator eventAggregator)
            : base(game, eventAggregator)
        {
            _multiEnvironment = multiEnvironment;
            _reelScene = multiEnvironment.SlotScene;
            _enginesCount = multiEnvironment.EnginesCount;

            _wrappers = new List<IndexedTouchWrapper>(_enginesCount);
            _engineAreas = new List<TransformModel>(_enginesCount);
            _engineReelSizes = new List<Size>(_enginesCount);

            _configs = multiEnvironment.MultiReelsConfigs;

            // The base field starts at 0, so after the loop it holds the largest symbol height of
            // all engines; heights 150 and 200 leave 200.
            foreach (var item in _configs)
            {
                _engineReelSizes.Add(new Size((int)item.SymbolSize.X, (int)item.SlotSize.Y) );

                int symbolHeight = (int)item.SymbolSize.Y;
                if (_minReelSizeHeight < symbolHeight)
                {
                    _minReelSizeHeight = symbolHeight;
                }
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            for (int i = 0; i < _enginesCount; ++i)
            {
                var convention = _multiEnvironment.MultiSlotParams.Params[i].ResourceConvention;

                // The touchable node covers the whole slot area of that engine, and its origin is
                // the holder's origin.
                Size reelSize = new Size((int) _configs[i].SlotSize.X, (int) _configs[i].SlotSize.Y);

                // The holder name is the engine's IconsHolderName pattern filled with the engine
                // index i.
                var holder = _reelScene.FindById(string.Format(convention.IconsHolderName, i));

                V2SceneObject node = new V2SceneObject(Game)
                {
                    IsTouchable = true
                };

                node.TouchableArea = new Rectangle(Vector2D.Zero, reelSize);
                
                // This has to run before the transform is stored below, so the stored transform
                // belongs to the node once it sits under its holder.
                AddedCheatToHolder(holder, node);

                IndexedTouchWrapper wrapper = new IndexedTouchWrapper(i, node);
                _wrappers.Add(wrapper);
         
                wrapper.Touch += WrapperOnTouch;
                _engineAreas.Add(node.TransformModel);
            }
        }

        protected void AddedCheatToHolder(GameComponent holder, V2SceneObject cheat)
        {
            // A V2 scene takes the node as it is. Any other scene version gets it wrapped in a
            // Node2SceneObject first.
            if (_multiEnvironment.SlotParams.SceneVersion == ContentSystem.Scenes.SceneVersion.V2)
            {
                holder.AddChild(cheat);
                return;
            }

            Node2SceneObject cheatWrapper = new Node2SceneObject(cheat.Game, cheat);
            holder.AddChild(cheatWrapper);
        }

        private void WrapperOnTouch(int engine, AbstractTouchEvent e)
        {
            this.ProcessTouch(engine, e);
        }

        protected override void Dispose(bool disposing)
        {
            // Only an explicit dispose detaches the wrappers from their nodes; the base dispose
            // runs either way.
            if (disposing)
            {
                foreach (var item in _wrappers)
                {
                    item.Unsubscribe();
                }
            }
            base.Dispose(disposing);
        }

        protected override int GetReelIndex(int index, Touch touch)
        {
            // With a symbol width of 180, local x 400 on an engine gives column 2, so GetCheat
            // picks Wild.
            Vector2D localPoint = _engineAreas[index].InvertTransformVector(new Vector2D(touch.Location.X, touch.Location.Y));
            return (int)(localPoint.X / _engineReelSizes[index].Width);
        }
    }
}
