/*
 * Spreads coins outward over available positions in breadth-first order, with Priority counting
 * steps from a starting coin and adjacency decided by IsNeighbour. GenerateNeighbours fills each
 * starting coin's neighbour list with adjacent available positions that are not starting
 * positions. GetUniqueNeighbours walks neighbour lists ring by ring so each position goes to one
 * node only, returning copies with priority rising by one per ring.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Slot.Slot.Slot450.Model.Coins;
using Evtero;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Coins.Controllers
{
    public class Slot450CoinDuplicationController : ISlot450CoinDuplicationController
    {

        public void GenerateNeighbours(List<Slot450CoinModel> startingNodes, List<Point> availablePositions)
        {
            HashSet<Point> processedPositions = new HashSet<Point>();
            Queue<Slot450CoinModel> nodesToProcess = new Queue<Slot450CoinModel>();

            foreach (var start in startingNodes)
            {
                nodesToProcess.Enqueue(start);
            }

            while (nodesToProcess.Count > 0)
            {
                var currentNode = nodesToProcess.Dequeue();

                // Add returns false for a position already expanded, so a position queued twice
                // from different coins is expanded only once.
                if (!processedPositions.Add(currentNode.Position)) continue;

                foreach (var position in availablePositions)
                {
                    if (currentNode.Position.Equals(position)) continue;

                    if (!currentNode.IsNeighbour(position)) continue;

                    else if (!startingNodes.Select(x => x.Position).Contains(position))
                    {
                        currentNode.AddNeighbour(position);
                    }

                    if (processedPositions.Contains(position)) continue;

                    if (!startingNodes.Select(x => x.Position).Contains(position))
                    {
                        // Queued nodes are new models one step further out; neighbours added to
                        // them stay inside this method, and only the starting nodes passed in keep
                        // their lists.
                        nodesToProcess.Enqueue(new Slot450CoinModel(position, currentNode.Priority + 1));
                    }
                }
            }
        }


        public List<Slot450CoinModel> GetUniqueNeighbours(List<Slot450CoinModel> nodes, List<Point> availablePositions)
        {
            var allPositions = new HashSet<Point>();
            var finalNodes = new List<Slot450CoinModel>();
            var queue = new Queue<Slot450CoinModel>();

            foreach (var node in nodes)
            {
                queue.Enqueue(node);
            }

            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                var validNeighbours = new List<Point>();

                foreach (var neighbour in node.Neighbours)
                {
                    // The node dequeued first claims a shared position: if two coins both touch
                    // position P, the one earlier in the list keeps P and the other drops it.
                    if (allPositions.Add(neighbour) == false) continue;

                    validNeighbours.Add(neighbour);
                }

                // Each processed node is returned as a copy holding only its claimed neighbours;
                // the input nodes are left unchanged.
                finalNodes.Add(new Slot450CoinModel(node.Position, node.Priority) { Neighbours = validNeighbours });

                foreach (var neighbour in validNeighbours)
                {
                    var temp = new Slot450CoinModel(neighbour, node.Priority + 1);

                    foreach (var position in availablePositions)
                    {
                        // A neighbour's own candidates skip positions already claimed, so later
                        // rings do not take back earlier ones.
                        if (temp.Position.Equals(position) || !temp.IsNeighbour(position) || allPositions.Contains(position))
                            continue;

                        temp.AddNeighbour(position);
                    }

                    queue.Enqueue(temp);
                }
            }

            return finalNodes;
        }
    }
}
