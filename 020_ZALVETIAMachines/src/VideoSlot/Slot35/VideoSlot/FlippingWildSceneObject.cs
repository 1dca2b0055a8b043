/*
 * Animates a wild that walks cell by cell by alternating between two child scenes, a wild scene
 * and a flip scene, each driven by its own state machine. Each move call picks the named state
 * (right, left, down or up) on the current scene, queues its playback, and switches the current
 * scene at queue time, so queued steps alternate between the two scenes. When a step's enter
 * action completes, the object shifts its own position by one cell plus Offset and resets that
 * machine with an "empty" event. Finish queues a reset of both scenes and then raises
 * AnimationFinished.
 */
using System;
using ZALVETIA.Machines.Minigame;
using ZALVETIA.Machines.Minigame.SmartMiniGameV2;
using Evtero;
using Evtero.Content;
using Evtero.Events;
using Evtero.Ext.Utils;
using Evtero.Fsm;
using Evtero.Scene.V2;

#pragma warning disable 67

namespace ZALVETIA.Machines.VideoSlot.Slot35.VideoSlot
{
    public class FlippingWildSceneObject : SceneObject
    {
        /// <summary>
        /// Gap added to Size on each step: 11 units horizontally and none vertically by default.
        /// </summary>
        private Vector2D m_offset = new Vector2D(11f, 0);
        private readonly SceneObject m_flipScene;
        private readonly SceneObject m_wildScene;
        private AnimationState m_currentAnimationState;
        private readonly QueueAnimationManager m_queueManager = new QueueAnimationManager((StateMachineExecute)null);


        public event Action AnimationFinished;
        public event Action<Node, SceneObject> MovementFinished;

        public Vector2D Offset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }

        public FlippingWildSceneObject(Game game, IContentManager contentManager, SceneObject wildScene, SceneObject flipScene, AnimationState initState)
            : base(game)
        {
            m_wildScene = wildScene;
            m_flipScene = flipScene;
            m_currentAnimationState = initState;
            AddChild(wildScene);
            AddChild(flipScene);
        }

        /// <summary>
        /// Does nothing unless the current state is Wild or flip, so any other initial
        /// AnimationState leaves every move unqueued.
        /// </summary>
        private void Move(string stateName, Node node)
        {
            if (m_currentAnimationState == AnimationState.Wild)
            {
                AbstractState state = m_wildScene.StateMachine.FindStateById<AbstractState>(stateName);
                m_queueManager.AddToQueue(() =>
                {
                    // The Done handler runs once and is then removed, so the position jump and
                    // reset happen a single time per step, after the enter animation ends.
                    EventUtils.SubscribeFireOnceEvent(a => state.EnterAction.Done += a,
                                a => state.EnterAction.Done -= a,
                                () =>
                                {
                                    TransformModel.Position = GetDestinationPos(stateName);
                                    m_wildScene.StateMachine.SendEvent(new ParamEvent<string>("empty"));
                                }
                    );

                    m_wildScene.StateMachine.SendEvent(new ParamEvent<string>(state.Id));

                }, state.EnterAction);


                // Switched when the step is queued rather than when it plays, so the next Move
                // call already targets the flip scene.
                m_currentAnimationState = AnimationState.flip;
            }
            else if(m_currentAnimationState == AnimationState.flip)
            {
                AbstractState state = m_flipScene.StateMachine.FindStateById<AbstractState>(stateName);
                m_queueManager.AddToQueue(() =>
                {
                    EventUtils.SubscribeFireOnceEvent(a => state.EnterAction.Done += a,
                                a => state.EnterAction.Done -= a,
                                () =>
                                {
                                    TransformModel.Position = GetDestinationPos(stateName);
                                    // MovementFinished is raised only for steps played on the flip
                                    // scene, with the node reached.
                                    if(MovementFinished != null)
                                        MovementFinished(node, this);
                                    m_flipScene.StateMachine.SendEvent(new ParamEvent<string>("empty"));
                                }
                    );

                    m_flipScene.StateMachine.SendEvent(new ParamEvent<string>(state.Id));

                }, state.EnterAction);
                m_currentAnimationState = AnimationState.Wild;
            }
        }

        public void Finish()
        {
            m_queueManager.AddToQueue(() =>
            {
                m_flipScene.StateMachine.SendEvent(new ParamEvent<string>("empty"));
                m_wildScene.StateMachine.SendEvent(new ParamEvent<string>("empty"));
                if (AnimationFinished != null) AnimationFinished();
            }, null);
        }

        /// <summary>
        /// Computed when a step completes, from the position at that moment, so steps add up: with
        /// a Width of 100 and the default Offset, two right moves shift X by 222. An unknown name
        /// gives Vector2D.Zero.
        /// </summary>
        private Vector2D GetDestinationPos(string pos)
        {
            if (pos == "right")
                return new Vector2D(TransformModel.Position.X + Size.Width + Offset.X, TransformModel.Position.Y);
            if (pos == "left")
                return new Vector2D(TransformModel.Position.X - Size.Width - Offset.X, TransformModel.Position.Y);
            if (pos == "down")
                return new Vector2D(TransformModel.Position.X, TransformModel.Position.Y + Size.Height + Offset.Y);
            if (pos == "up")
                return new Vector2D(TransformModel.Position.X, TransformModel.Position.Y - Size.Height - Offset.Y);
            return Vector2D.Zero;
        }

        public void MoveRight(Node node)
        {
            Move("right", node);
        }

        public void MoveLeft(Node node)
        {
            Move("left", node);
        }

        public void MoveDown(Node node)
        {
            Move("down", node);
        }

        public void MoveUp(Node node)
        {
            Move("up", node);
        }
    }
}
