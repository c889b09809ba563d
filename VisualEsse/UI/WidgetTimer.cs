/*
 * Measures the wall-clock time between successive Render calls and is meant to be called once per
 * frame. The first call only records the start time, so FrameTime stays zero until the second
 * call.
 */
using System;

namespace VisualEsse.UI
{
    public class WidgetTimer
    {
        protected bool firstFrame = true;
        protected DateTime prevTime;
        protected TimeSpan frameTime = new TimeSpan(0, 0, 0);

        public void Render()
        {
            if (firstFrame)
            {
                prevTime = DateTime.Now;
                firstFrame = false;
                return;
            }
            DateTime currTime = DateTime.Now;
            frameTime = currTime - prevTime;
            prevTime = currTime;
        }

        public TimeSpan FrameTime
        {
            get { return frameTime; }
        }


    }
}
