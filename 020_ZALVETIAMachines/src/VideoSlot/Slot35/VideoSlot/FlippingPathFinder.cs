/*
 * Builds the grid route that a flipping wild travels through the reels. CalculateFlippingPath
 * joins each pair of consecutive wild cells with a walk of one cell per step.
 * BuildAdditionalPoints then extends the route at its start and at its end out to a grid edge,
 * plus one cell beyond it, so the route begins and ends off the board. FlippingWildAction replays
 * the resulting Node list as moves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Minigame;
using ZALVETIA.Machines.VideoSlot.VideoSlot;

namespace ZALVETIA.Machines.VideoSlot.Slot35.VideoSlot
{
    using Slot = ZALVETIA.Machines.VideoSlot.VideoSlot.Slot;

    class FlippingPathFinder
    {
        public List<Node> CalculateFlippingPath(List<Node> wilds)
        {
            List<Node> path = new List<Node>();
            if (wilds.Count == 0)
                return path;

            // Each segment holds both its start node and its end node, so every inner wild appears
            // twice in a row; two equal consecutive nodes produce no move when the path is
            // replayed.
            if (wilds.Count > 1)
            {
                for (var i = 0; i < wilds.Count - 1; i++)
                {
                    path.AddRange(GetPathBetweenNodes(wilds[i], wilds[i + 1]));
                }
            }
            else
            {
                path.Add(wilds[0]);
            }

            path = BuildAdditionalPoints(path, path[0]);
            path = BuildAdditionalPoints(path, path[path.Count - 1], true);

            return path;
        }

        /// <summary>
        /// Extends the front of the path (outPoints false) or its back (outPoints true). An end
        /// already on the border gets one off-board node. Otherwise the shorter straight run to an
        /// edge, horizontal or vertical, is added, followed by the off-board node. Only this second
        /// case sets InitState on the outer node: Up for an odd X or Down for an even X on
        /// horizontal runs, and Wild on vertical runs.
        /// </summary>
        private List<Node> BuildAdditionalPoints(List<Node> path, Node entryPoint, bool outPoints = false)
        {
            if (isBorderPoint(path[outPoints ? path.Count - 1 : 0]))
            {
                path.Insert(outPoints ? path.Count : 0,AddBorderPoint(path[outPoints ? path.Count - 1 : 0]));
                return path;
            }
            var p1 = new List<Node>();
            var p2 = new List<Node>();

            // X above 2 runs toward the last reel, otherwise toward reel 0; Y above 1 runs toward
            // the last row, otherwise toward row 0; no run includes the entry cell.
            if (entryPoint.X > 2)
                for (int i = Slot.ReelsCount - 1; i > entryPoint.X; i--)
                    p1.Insert(outPoints ? p1.Count :0,new Node(i, entryPoint.Y, false));
            else
                for (int i = entryPoint.X - 1; i >= 0; i--)
                    p1.Insert(outPoints ? p1.Count :0,new Node(i, entryPoint.Y, false));

            if (entryPoint.Y > 1)
                for (int i = Slot.IconsCount - 1; i > entryPoint.Y; i--)
                    p2.Insert(outPoints ? p2.Count :0,new Node(entryPoint.X, i, false));
            else
                for (int i = entryPoint.Y - 1; i >= 0; i--)
                    p2.Insert(outPoints ? p2.Count :0,new Node(entryPoint.X, i, false));

            bool less = p1.Count < p2.Count;

            // Equal lengths pick either leg at random with even odds.
            if (p1.Count == p2.Count)
                less = StaticRandom.Instance.Next() % 2 == 0;
            if (less)
            {
                path.InsertRange(outPoints ? path.Count : 0,p1);
                path.Insert(outPoints ? path.Count : 0,AddBorderPoint(path[outPoints ? path.Count - 1 : 0]));
                path[outPoints ? path.Count - 1 : 0].InitState = entryPoint.X % 2 > 0
                    ? AnimationState.Up
                    : AnimationState.Down;
            }
            else
            {
                path.InsertRange(outPoints ? path.Count : 0,p2);
                path.Insert(outPoints ? path.Count : 0,AddBorderPoint(path[outPoints ? path.Count - 1 : 0]));
                path[outPoints ? path.Count - 1 : 0].InitState = AnimationState.Wild;

            }

            return path;
        }

        private bool isBorderPoint(Node node)
        {
            if (node.X == 0 || node.Y == 0)
                return true;
            if (node.X + 1 == Slot.ReelsCount || node.Y + 1 == Slot.IconsCount)
                return true;
            return false;
        }

        /// <summary>
        /// Checks the last reel, reel 0, the last row and row 0 in that order, so a corner cell
        /// leaves sideways; a cell on no edge is returned unchanged.
        /// </summary>
        private Node AddBorderPoint(Node entryPoint)
        {
            if (entryPoint.X + 1 >= Slot.ReelsCount)
            {
                entryPoint = new Node(entryPoint.X + 1, entryPoint.Y, false);
            }
            else if (entryPoint.X - 1 < 0)
            {
                entryPoint = new Node(entryPoint.X - 1, entryPoint.Y, false);
            }
            else if (entryPoint.Y + 1 >= Slot.IconsCount)
            {
                entryPoint = new Node(entryPoint.X, entryPoint.Y + 1, false);
            }
            else if (entryPoint.Y - 1 < 0)
            {
                entryPoint = new Node(entryPoint.X, entryPoint.Y - 1, false);
            }
            return entryPoint;
        }

        /// <summary>
        /// Steps along whichever axis has the larger remaining distance, and along Y on ties.
        /// Example: (0,0) to (2,1) gives (0,0),(1,0),(1,1),(2,1).
        /// </summary>
        private IEnumerable<Node> GetPathBetweenNodes(Node startPos, Node endPos)
        {
            var path = new List<Node>();
            path.Add(startPos);

            var deltaX = endPos.X - startPos.X;
            var deltaY = endPos.Y - startPos.Y;
            var posX = startPos.X;
            var posY = startPos.Y;

            while (Math.Abs(deltaX) + Math.Abs(deltaY) > 0)
            {
                if (Math.Abs(deltaX) > Math.Abs(deltaY))
                {
                    posX += deltaX > 0 ? 1 : -1;
                }
                else
                {
                    posY += deltaY > 0 ? 1 : -1;
                }

                path.Add(new Node(posX, posY, false));
                deltaX = endPos.X - posX;
                deltaY = endPos.Y - posY;
            }

            // When start and end coincide the list holds only startPos, so the caller's own node
            // gets flagged.
            path.Last().HasStamp = true;

            return path;
        }
    }
}
