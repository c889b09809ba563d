/*
 * Checks the time rules without any window: snapping a time to a context's steps, the union kept
 * by a composite context, and the one-step-per-second ticking of a playing WorldTime. These tests
 * are not in the Host collection and make no Host calls, so they run on the test thread.
 */
using System;
using System.Threading;
using VisualEsse.UI;
using Xunit;

namespace Tests.Base
{
    public class RuleTests
    {
        static readonly DateTime T0 = new DateTime(2000, 1, 1);

        /// <summary>
        /// Builds a context whose bounds are whole hours after T0.
        /// </summary>
        static Context Ctx(int fromHours, int toHours, int stepHours)
        {
            return new Context { TimeMin = T0.AddHours(fromHours), TimeMax = T0.AddHours(toHours), TimeStep = TimeSpan.FromHours(stepHours) };
        }

        [Fact]
        public void NearestTimeSnapsToStepsWithinRange()
        {
            Context c = Ctx(0, 24, 6);
            // With 0 to 24 hours in 6-hour steps: 7 snaps to 6, 10 to 12, 100 is clamped to 24 and
            // -5 to 0.
            Assert.Equal(T0.AddHours(6), TimeContextUtils.GetNearestTime(c, T0.AddHours(7)));
            Assert.Equal(T0.AddHours(12), TimeContextUtils.GetNearestTime(c, T0.AddHours(10)));
            Assert.Equal(T0.AddHours(24), TimeContextUtils.GetNearestTime(c, T0.AddHours(100)));
            Assert.Equal(T0, TimeContextUtils.GetNearestTime(c, T0.AddHours(-5)));
        }

        [Fact]
        public void CompositeContextIsTheUnionAndEmptyDoesNotThrow()
        {
            CompositeTimeContext c = new CompositeTimeContext(Ctx(0, 24, 6));
            Context second = Ctx(12, 48, 3);
            c.AddContext(second);
            Assert.Equal(T0, c.TimeMin);
            Assert.Equal(T0.AddHours(48), c.TimeMax);
            // The union is expected to use 3 hours, the finer of the two steps; removing the
            // second context brings TimeMax back to 24.
            Assert.Equal(TimeSpan.FromHours(3), c.TimeStep);
            c.RemoveContext(second);
            Assert.Equal(T0.AddHours(24), c.TimeMax);

            CompositeTimeContext empty = new CompositeTimeContext();
            // An empty composite must still give a range that is not inverted, and it returns a
            // time unchanged.
            Assert.True(empty.TimeMin <= empty.TimeMax);
            Assert.Equal(T0.AddHours(5), TimeContextUtils.GetNearestTime(empty, T0.AddHours(5)));
        }

        [Fact]
        public void PlayingTicksOneStepPerSecondUnlessSuspendedAndStopsAtTheEnd()
        {
            WorldTime wt = new WorldTime { TimeContext = Ctx(0, 6, 6), Time = T0 };
            wt.Start();
            // A tick right after Start does not move the time: a step needs a second to pass.
            wt.Tick();
            Assert.Equal(T0, wt.Time);
            Thread.Sleep(1050);
            wt.Suspend();
            // While suspended, a tick after the second does nothing; after Resume the next tick
            // takes the step.
            wt.Tick();
            Assert.Equal(T0, wt.Time);
            wt.Resume();
            wt.Tick();
            Assert.Equal(T0.AddHours(6), wt.Time);
            Thread.Sleep(1050);
            wt.Tick();
            wt.Time = T0;
            Thread.Sleep(1050);
            wt.Tick();
            // After reaching TimeMax playing stops, so a later tick leaves the reset time at T0.
            Assert.Equal(T0, wt.Time);
        }
    }
}
