/*
 * Tests the PlatformThreading factories. A timer with AutoReset off fires once within 300 ms of
 * Start. A semaphore created with 0 free slots and a maximum of 1 times out until a slot is
 * released.
 */
using System.Threading;
using System.Threading.Tasks;
using Melretix.Threading;
using Melretix.Threading.Semaphore;

namespace Http.Tests
{
    public class ThreadingTests
    {
        [Fact]
        public async Task A_one_shot_timer_raises_Elapsed_once_after_Start()
        {
            var raised = 0;
            using var timer = PlatformThreading.CreateTimer(20, () => Interlocked.Increment(ref raised));
            timer.AutoReset = false;

            timer.Start();
            await Task.Delay(300);

            Assert.Equal(1, raised);
        }

        [Fact]
        public async Task A_semaphore_wait_times_out_until_a_slot_is_released()
        {
            using var semaphore = PlatformThreading.CreateSemaphore(0, 1);

            Assert.False(await semaphore.WaitAsync(50));
            // Release returns the count before the release, which is 0 here.
            Assert.Equal(0, semaphore.Release());
            Assert.True(await semaphore.WaitAsync(System.TimeSpan.FromMilliseconds(50)));
        }
    }
}
