using System.Collections.Generic;
using ZALVETIA.Machines.Slot.Common.Infra;
using ZALVETIA.Machines.Slot.EnvironmentComponents;
using ZALVETIA.Machines.Slot.SlotCommon;
using ReelsEngine;
using ReelsEngine.BaseGame;
using ReelsEngine.BaseGame.GameStateMachine.States;
using ReelsEngine.BaseGame.ReelNetAPI;
using ReelsEngine.ReelsSceneObjects;
using ReelsEngine.V2ToV3Migration;
using Evtero.Scene.V2;

namespace ZALVETIA.Machines.Slot.Slot.Slot101
{
    /// <summary>
    /// Component responsible for initialising wild activator for slot 101
    /// </summary>
    internal class Slot101WildActivatorComponent : EnvironmentComponent
    {
        /// <summary>
        /// Slot scene
        /// </summary>
        protected Evtero.Components.GameComponent _slotScene;

        /// <summary>
        /// Slot parametres
        /// </summary>
        protected IGraphicsSlotParams _slotParams;
        private SlotStateProvider _slotState;

        /// <summary>
        /// Reel config parameters
        /// </summary>
        protected IReelsConfig _reelConfig;

        /// <summary>
        /// Wild activator for slot
        /// </summary>
        protected Slot101WildActivator _wildActivator;

        /// <summary>
        /// Loads data for component
        /// </summary>
        /// <param name="context"></param>
        public override void Load(LoadContext context)
        {
            _slotScene = context.Scene as SceneObject;
            _slotParams = context.SlotParams;
            _slotState = context.SlotState;
        }

        /// <summary>
        /// Subscribing on GameStateMachine.MakeRequest.ParamedEntered event
        /// </summary>
        public override void Subscribe()
        {
            base.Subscribe();
            GameStateMachine.MakeRequest.ParamedEntered += MakeRequestOnParamedEntered;
        }

        /// <summary>
        /// Initialises wild activator for slot
        /// </summary>
        public override void ProcessEnvironment()
        {
            _reelConfig = ((GameEnvironment)MachineEnvironment).ReelConfig;
            // The overlay scene is added under the slot's animated icon holder so it draws with
            // the reel icons.
            var animHolderForSlot = _slotScene.BfSearch<SceneObject>(_slotParams.ResourceConvention.AnimIconHolderName);
            var scene = new IconsSceneObject(_slotScene.Game);
            animHolderForSlot.AddChild(scene);

            // Wild icon 16 is animated and 23 is its static overlay; the win scan below also
            // checks for 16.
            _wildActivator = new Slot101WildActivator(((GameEnvironment)MachineEnvironment).ReelEngine, scene, 16, 23);
            ((GameEnvironment)MachineEnvironment).WildActivator = _wildActivator;
        }
        
        /// <summary>
        /// Counts wilds that a win line in the current response and stored them in component.
        /// </summary>
        /// <param name="current">current response</param>
        /// <param name="previous">previous response</param>
        protected void MakeRequestOnParamedEntered(SpinResponse current, SpinResponse previous)
        {
            // Positions are only collected during regular free spins; otherwise the previous list
            // stays in place.
            if (current != null && current.WinLines != null && _slotState.IsRegularFreespins)
            {
                var newWilds = new List<int>();
                var positions = new List<Evtero.Vector2D>();

                var viewReels = current.ViewReels;
                foreach (Line line in current.WinLines)
                {
                    foreach (int icon in line.IconsIndexes)
                    {
                        // Win line indexes are row-major. With 5 columns, index 7 gives reel 2 and
                        // row 1.
                        int reel = icon % _slotParams.SlotColumns;
                        int lineIndex = icon / _slotParams.SlotColumns;

                        // A wild that appears on several win lines is added only once.
                        if (viewReels[reel][lineIndex] == 16 && newWilds.Contains(icon) == false)
                        {
                            newWilds.Add(icon);

                            // Pixel position is the column and row times the symbol size, relative
                            // to the reels' origin.
                            positions.Add(new Evtero.Vector2D(_reelConfig.SymbolSize.X * reel, _reelConfig.SymbolSize.Y * lineIndex));
                        }
                    }
                }
                _wildActivator.SetWildsPositions(positions);
            }
        }

        /// <summary>
        /// Unsubscribind all handlers
        /// </summary>
        public override void Unsubscribe()
        {
            if (GameStateMachine != null)
            {
                GameStateMachine.MakeRequest.ParamedEntered -= MakeRequestOnParamedEntered;
            }
        }
    }
}
