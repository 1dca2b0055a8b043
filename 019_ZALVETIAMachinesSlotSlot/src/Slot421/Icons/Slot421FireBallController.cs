/*
 * Places and animates one fire-ball scene node per line, then runs the prize bar's cart award for
 * the same reel in parallel. Nodes are found lazily by id, keyed by line number starting at the
 * icons config's MinLine, so no scene lookup happens until a fire ball is first used.
 * GetFireBallAnimation moves the ball to the reel's column and posts a state-machine event chosen
 * by the line. StopFireBallAnimation posts "default" to the same node. A line with no fire ball
 * gets an empty action from the first method and is ignored by the second.
 */
using ZALVETIA.Machines.Core;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Actions;
using ZALVETIA.Machines.Slot.Scene;
using ZALVETIA.Machines.Slot.Slot.Slot421.Configs;
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;
using ZALVETIA.Machines.Slot.Slot.Slot421.PrizeBar;
using Evtero;
using Evtero.Actions;
using Evtero.Actions.Interval;
using Evtero.Scene.V3;
using ReelsEngine.V2ToV3Migration;
using System;
using System.Collections.Generic;
using Evtero.Ext;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Icons
{
    public class Slot421FireBallController
    {
        private readonly ISlotSceneProvider _slotSceneProvider;
        private readonly IReelEngine _reelEngine;
        private readonly Slot421IconsConfig _iconsConfig;
        /// <summary>
        /// The holder's X position is the left edge used for every fire-ball column, and it is
        /// resolved on first use.
        /// </summary>
        private readonly Lazy<ContainerNode> _iconsHolder;
        private readonly Slot421PrizeBarController _prizeBarController;
        private readonly Slot421FireBallConfig _fireBallConfig;
        /// <summary>
        /// Maps line number to a lazily found fire-ball node; it is filled once in the constructor
        /// and never changed afterwards.
        /// </summary>
        private Dictionary<int, Lazy<ControlNode>> _fireBalls;

        public Slot421FireBallController(ISlotSceneProvider slotSceneProvider,
            IReelEngine reelEngine,
            Slot421IconsConfig iconsConfig,
            Slot421PrizeBarController prizeBarController,
            Slot421FireBallConfig fireBallConfig)
        {
            _slotSceneProvider = slotSceneProvider;
            _reelEngine = reelEngine;
            _iconsConfig = iconsConfig;
            _prizeBarController = prizeBarController;
            _fireBallConfig = fireBallConfig;
            InitializeFireBalls();
            _iconsHolder = new Lazy<ContainerNode>(() => _slotSceneProvider.SlotScene.FindById<ContainerNode>(_fireBallConfig.IconsHolderName));
        }

        private void InitializeFireBalls()
        {
            _fireBalls = new Dictionary<int, Lazy<ControlNode>>();
            for (int i = 0; i < _fireBallConfig.FireBallCount; i++)
            {
                // The id is copied into a local on each pass, so each lazy lookup keeps its own
                // formatted id instead of sharing the loop variable.
                var fireBallId = string.Format(_fireBallConfig.FireBallId, i);
                _fireBalls.Add(_iconsConfig.MinLine + i, new Lazy<ControlNode>(() =>
                        _slotSceneProvider.SlotScene.FindById<ControlNode>(fireBallId)));
            }
        }

        public AbstractIntervalAction GetFireBallAnimation(int reel, int line)
        {
            // A line outside the configured range yields a zero-length action, so callers can
            // still put it in a sequence.
            if (!_fireBalls.TryGetValue(line, out var fireBall) )
            {
                return new EmptyIntervalAction(0);
            }
            // The position is set when the action is built, not when it runs, and this forces the
            // node lookup immediately.
            UpdateFireBallPosition(reel, fireBall.Value);
            var fireBallAnimation = new FuncIntervalAction(() =>  fireBall.Value.PostStateMachineEvent(string.Format(_fireBallConfig.FireBallAnimationId,Math.Abs(line-_iconsConfig.MinLine))), true);
            // The cart award waits CartAwardDelay and then runs alongside the fire ball, so both
            // start together and the combined action lasts as long as the longer branch.
            var cartAnimation = new SeriesAction(
                new DelayAction(_fireBallConfig.CartAwardDelay),
                _prizeBarController.GetCartAwardAnimation(reel));
            return new ParallelInterval(fireBallAnimation, cartAnimation);
        }
        
        public void StopFireBallAnimation(int reel, int line)
        {
            if (!_fireBalls.TryGetValue(line, out var fireBall) )
            {
                return;
            }
            // Posting "default" returns the ball's state machine to its resting state.
            fireBall.Value.PostStateMachineEvent("default");
        }
        
        
        private void UpdateFireBallPosition(int reel, ControlNode fireBall)
        {
            // Only X moves: holder X plus reel times symbol width, so holder X 100, width 150 and
            // reel 2 give X 400, while Y keeps the ball's own row.
            var position = new Vector2D
            {
                X = _iconsHolder.Value.TransformModel.Position.X + reel * _reelEngine.ReelConfig.SymbolSize.X,
                Y = fireBall.TransformModel.Position.Y,
            };
            fireBall.TransformModel.Position = position;
        }
    }
}
