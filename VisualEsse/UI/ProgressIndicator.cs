/*
 * Shows a status text that pulses in green while an action is set. Setting Action to a non-empty
 * string restarts the pulse at full opacity, fading down. Render advances the opacity by the time
 * elapsed since the last frame and reverses direction at 0 and 1.
 */
using System;
using System.Drawing;
using Microsoft.DirectX.Direct3D;
using WorldWind.Widgets;
using WorldWind;

namespace VisualEsse.UI
{
    public class ProgressIndicator : WidgetBase, IProgressIndicator
    {
        public static readonly Size DefaultSize = new Size(200, 20);

        public ProgressIndicator()
        {
            ClientSize = DefaultSize;
        }

        protected string action;

        public string Action
        {
            get { return action; }
            set
            {
                action = value;
                // An empty action stops the pulse and leaves opacity at its current value; null is
                // not empty, so it starts the pulse.
                if (action == "")
                {
                    dir = 0;
                }
                else
                {
                    prev = DateTime.Now;
                    opacity = 1;
                    dir = -1;
                }
            }
        }

        public int Maximum
        {
            get { throw new Exception("The method or operation is not implemented."); }
            set { throw new Exception("The method or operation is not implemented."); }
        }

        public int Current
        {
            get { throw new Exception("The method or operation is not implemented."); }
            set { throw new Exception("The method or operation is not implemented."); }
        }

        public int Step
        {
            get { throw new Exception("The method or operation is not implemented."); }
            set { throw new Exception("The method or operation is not implemented."); }
        }

        public void PerformStep()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        protected int dir;
        protected DateTime prev;
        protected double opacity = 1.0;

        public override void Render(DrawArgs da)
        {
            if (dir != 0)
            {
                DateTime now = DateTime.Now;
                TimeSpan delta = now - prev;
                // Opacity changes by 0.5 per second, so a full fade from 1 to 0 takes 2 seconds. A
                // long gap between frames overshoots and is clamped at the bound.
                opacity += 0.5 * dir * delta.TotalSeconds;
                if (opacity <= 0)
                {
                    opacity = 0;
                    dir = 1;
                }
                else if (opacity >= 1)
                {
                    opacity = 1;
                    dir = -1;
                }
                prev = now;
            }

            // The opacity animation keeps advancing while the widget is hidden; only the drawing
            // is skipped.
            if (visible)
            {
                da.defaultDrawingFont.DrawText(null, action,
                    new Rectangle(AbsoluteLocation.X, AbsoluteLocation.Y, size.Width, size.Height),
                    DrawTextFormat.Center,
                    Color.FromArgb((int)(255 * opacity), 0, 255, 0));

            }
        }
    }
}
