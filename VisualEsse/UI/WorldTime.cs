using System;
using System.Collections.Generic;
using VisualEsse.DataEngine;

namespace VisualEsse.UI
{
    /// <summary>
    /// The scene's current time. Steps stay within the time context; while playing, each Tick
    /// moves one TimeStep per second of wall-clock time, unless suspended.
    /// </summary>
    public class WorldTime
    {
        private DateTime time = DateTime.Today;
        private bool playing;
        private int suspended;
        private DateTime lastStep;

        public event WorldTimeChangedHandler TimeChanged;

        public ITimeContext TimeContext { get; set; }

        public DateTime Time
        {
            get { return time; }
            set
            {
                if (time == value)
                    return;
                time = value;
                if (TimeChanged != null)
                    TimeChanged(time);
            }
        }

        /// <summary>
        /// Moves the time, clamped to the context's range.
        /// </summary>
        public void AddHours(double hours)
        {
            DateTime t = time.AddHours(hours);
            if (TimeContext != null)
            {
                if (t > TimeContext.TimeMax)
                    t = TimeContext.TimeMax;
                if (t < TimeContext.TimeMin)
                    t = TimeContext.TimeMin;
            }
            Time = t;
        }

        public void Start()
        {
            playing = true;
            lastStep = DateTime.Now;
        }

        public void Stop()
        {
            playing = false;
        }

        public void Suspend()
        {
            suspended++;
        }

        public void Resume()
        {
            if (suspended > 0)
                suspended--;
        }

        /// <summary>
        /// Called each frame: one TimeStep per elapsed second while playing; playing stops at the
        /// context's end.
        /// </summary>
        public void Tick()
        {
            if (!playing || suspended > 0 || TimeContext == null || TimeContext.TimeStep <= TimeSpan.Zero)
                return;
            DateTime now = DateTime.Now;
            if ((now - lastStep).TotalSeconds < 1)
                return;
            lastStep = now;
            if (time >= TimeContext.TimeMax)
                Stop();
            else
                AddHours(TimeContext.TimeStep.TotalHours);
        }
    }

    /// <summary>
    /// The union of several time contexts: the earliest start, the latest end and the finest step.
    /// Empty, it spans all times with no step.
    /// </summary>
    public class CompositeTimeContext : ITimeContext
    {
        private readonly List<ITimeContext> contexts = new List<ITimeContext>();

        public CompositeTimeContext()
        {
        }

        public CompositeTimeContext(ITimeContext context)
        {
            AddContext(context);
        }

        public void AddContext(ITimeContext context)
        {
            contexts.Add(context);
        }

        public void RemoveContext(ITimeContext context)
        {
            contexts.Remove(context);
        }

        public DateTime TimeMin
        {
            get
            {
                DateTime t = contexts.Count == 0 ? DateTime.MinValue : DateTime.MaxValue;
                foreach (ITimeContext c in contexts)
                    if (c.TimeMin < t)
                        t = c.TimeMin;
                return t;
            }
        }

        public DateTime TimeMax
        {
            get
            {
                DateTime t = contexts.Count == 0 ? DateTime.MaxValue : DateTime.MinValue;
                foreach (ITimeContext c in contexts)
                    if (c.TimeMax > t)
                        t = c.TimeMax;
                return t;
            }
        }

        public TimeSpan TimeStep
        {
            get
            {
                TimeSpan s = TimeSpan.Zero;
                foreach (ITimeContext c in contexts)
                    if (c.TimeStep > TimeSpan.Zero && (s == TimeSpan.Zero || c.TimeStep < s))
                        s = c.TimeStep;
                return s;
            }
        }
    }

    public static class TimeContextUtils
    {
        /// <summary>
        /// The context time TimeMin + k * TimeStep nearest to the given time, k within the range.
        /// </summary>
        public static DateTime GetNearestTime(ITimeContext context, DateTime time)
        {
            long step = context.TimeStep.Ticks;
            if (step <= 0)
                return time;
            long last = (context.TimeMax - context.TimeMin).Ticks / step;
            long k = (long)Math.Round((double)(time - context.TimeMin).Ticks / step);
            k = Math.Max(0, Math.Min(last, k));
            return context.TimeMin.AddTicks(k * step);
        }
    }
}
