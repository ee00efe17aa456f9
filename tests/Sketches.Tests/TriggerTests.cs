/*
 * Checks the start, click, delay and interval triggers by counting their action's firings across
 * simulated frames.
 */
using UnityEngine;
using Xunit;

namespace Sketches.Tests
{
    public class TriggerTests : EngineTest
    {
        [Fact]
        public void InvokeOnStart_FiresOnceAtStart()
        {
            var invoker = Add<InvokeOnStart>();
            int count = 0;
            invoker.action.AddListener(() => count++);
            // Nothing fires at AddComponent; the single firing comes once frames run.
            Assert.Equal(0, count);
            StandIn.Run(3);
            Assert.Equal(1, count);
        }

        [Fact]
        public void InvokeOnClick_FiresOnTheFrameTheLeftButtonGoesDown()
        {
            var invoker = Add<InvokeOnClick>();
            invoker.canRepeatInvoke = true;
            int count = 0;
            invoker.action.AddListener(() => count++);
            StandIn.Step();
            // The button is held for three frames but counts once; releasing and pressing again
            // counts a second time.
            StandIn.MouseButton(0, true);
            StandIn.Run(3);
            Assert.Equal(1, count);
            StandIn.MouseButton(0, false);
            StandIn.Step();
            StandIn.MouseButton(0, true);
            StandIn.Step();
            Assert.Equal(2, count);
        }

        [Fact]
        public void InvokeAfterDelay_FiresOnceAfterTheDelay()
        {
            var invoker = Add<InvokeAfterDelay>();
            invoker.delay = 0.5f;
            int count = 0;
            invoker.action.AddListener(() => count++);
            // 24 frames of 0.02 s reach 0.48 s, just short of the 0.5 s delay; 30 more reach 1.08
            // s, and without repeat it fires only once.
            StandIn.Run(24, 0.02f);
            Assert.Equal(0, count);
            StandIn.Run(30, 0.02f);
            Assert.Equal(1, count);
        }

        [Fact]
        public void InvokeOnInterval_WithRepeat_FiresEachInterval()
        {
            var invoker = Add<InvokeOnInterval>();
            invoker.interval = 0.25f;
            invoker.canRepeatInvoke = true;
            int count = 0;
            invoker.action.AddListener(() => count++);
            // 100 frames of 0.01 s cover 1.0 s, four 0.25 s intervals; the range allows three if
            // the last boundary lands after the final frame.
            StandIn.Run(100, 0.01f);
            Assert.InRange(count, 3, 4);
        }
    }
}
