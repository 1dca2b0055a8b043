/*
 * Plays a flipping-wild route as an interval action. Begin turns each step of a node path into a
 * queued move on FlippingWildSceneObject, horizontal before vertical, and queues Finish after the
 * last step. Update then reports the flag that the scene object's AnimationFinished event sets.
 */
using System.Collections.Generic;
using System.Linq;
using Evtero.Actions.Interval;
using Evtero.Ext.Utils;

namespace ZALVETIA.Machines.VideoSlot.Slot35.VideoSlot
{
    class FlippingWildAction : AbstractIntervalAction
    {
        private readonly List<Node> m_path;
        private readonly FlippingWildSceneObject m_flippingWildSceneObject;
        private bool m_done;

        public FlippingWildAction(List<Node> path, FlippingWildSceneObject flippingWildSceneObject)
        {
            m_path = path;
            m_flippingWildSceneObject = flippingWildSceneObject;
        }

        public override void Begin()
        {
            ShowFlippingPath();
            base.Begin();
        }

        private void ShowFlippingPath()
        {
            // Subscribed before anything is queued, so the flag is set whenever the queued finish
            // step runs.
            m_flippingWildSceneObject.AnimationFinished += () => m_done = true;

            // An empty or single-node path has nothing to move through and finishes at once.
            if (m_path.Count <= 1)
            {
                m_flippingWildSceneObject.Finish();
                return;
            }

            for (var i = 0; i < m_path.Count-1; i++)
            {
                Node currentNode = m_path[i];
                Node nextNode = m_path[i + 1];

                if (nextNode.X > currentNode.X)
                {
                    m_flippingWildSceneObject.MoveRight(nextNode);
                }
                else if (nextNode.X < currentNode.X)
                {
                    m_flippingWildSceneObject.MoveLeft(nextNode);
                }

                if (nextNode.Y > currentNode.Y)
                {
                    m_flippingWildSceneObject.MoveDown(nextNode);
                }
                else if (nextNode.Y < currentNode.Y)
                {
                    m_flippingWildSceneObject.MoveUp(nextNode);
                }

                // Finish is queued only after the last pair's moves, so it plays after every step.
                if (m_path.Count - 1 == i + 1)
                {
                    m_flippingWildSceneObject.Finish();
                }
            }
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            return m_done;
        }
    }
}
