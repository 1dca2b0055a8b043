/*
 * Tests TaskGraphBuilder: nodes declared in any order run after the nodes they depend on and
 * receive their results. The tests also cover a failing node blocking its dependants, a handler
 * turning a parent's fault into a value, and a pre-cancelled token stopping the run.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Core.Utils.TasksGraph;

namespace Core.Tests
{
    public class TaskGraphTests
    {
        [Fact]
        public async Task NodesRunAfterTheirParentsAndGetTheirResults()
        {
            var order = new ConcurrentQueue<string>();
            string sum = null;
            var graph = new TaskGraphBuilder();
            // "sum" depends on the node with identity "config" and on whichever node produces an
            // int. It is declared before both.
            graph.Node("sum").DependsOn("config").DependsOn<int>().Result(async (int n) =>
            {
                order.Enqueue("sum");
                return sum = (n + 1).ToString();
            });
            // The 50 ms delay makes "number" finish after "config", so only the position of "sum"
            // is fixed in the order.
            graph.Node("number").Result(async () =>
            {
                await Task.Delay(50);
                order.Enqueue("number");
                return 41;
            });
            graph.Node("config").Identity("config").Result(async () =>
            {
                await Task.Delay(20);
                order.Enqueue("config");
            });

            await graph.Run(CancellationToken.None);

            Assert.Equal("sum", order.ToArray()[2]);
            // 41 from "number" plus one gives "42".
            Assert.Equal("42", sum);
            Assert.Contains("number", order);
            Assert.Contains("config", order);
        }

        [Fact]
        public async Task AFailingNodeStopsItsDependants()
        {
            var dependantRan = false;
            var graph = new TaskGraphBuilder();
            // The delegate throws as soon as it is called, so the node never yields an int.
            graph.Node("broken").Result(new Func<int>(() => throw new InvalidOperationException("no number")));
            graph.Node("dependant").DependsOn<int>().Result(async (int n) =>
            {
                dependantRan = true;
                return n.ToString();
            });

            // Run rethrows the node's own exception type and message.
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => graph.Run(CancellationToken.None));

            Assert.Equal("no number", error.Message);
            Assert.False(dependantRan);
        }

        [Fact]
        public async Task AResultHandlerTurnsAParentFaultIntoAValue()
        {
            string received = null;
            var graph = new TaskGraphBuilder();
            graph.Node("broken").Result(new Func<int>(() => throw new InvalidOperationException()));
            graph.Node("dependant").DependsOn<int>(async parent =>
            {
                // The handler receives the parent's task and replaces its failure with -1, so the
                // dependant still runs.
                try { return await parent; } catch (InvalidOperationException) { return -1; }
            }).Result(async (int n) => received = n.ToString());

            // The run as a whole still fails, because the broken node itself failed.
            await Assert.ThrowsAsync<InvalidOperationException>(() => graph.Run(CancellationToken.None));

            Assert.Equal("-1", received);
        }

        [Fact]
        public async Task ACancelledGraphRunsNoNode()
        {
            var ran = false;
            var graph = new TaskGraphBuilder();
            graph.Node("any").Result(() => { ran = true; });

            // The token is cancelled before the run starts, so no node body may execute.
            await Assert.ThrowsAsync<OperationCanceledException>(() => graph.Run(new CancellationToken(true)));

            Assert.False(ran);
        }
    }
}
