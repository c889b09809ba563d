/*
 * Holds an integer value clamped to a minimum and maximum range and moves it in response to steps,
 * pages, slider drags and the mouse wheel. Every change goes through the Value setter, which
 * clamps the value and raises ValueChanged only when the stored value really changes. Changing the
 * bounds through Minimum or Maximum can also move the value, but that path raises no event.
 * Derived widgets call the protected helpers to turn the value into a slider offset and to turn a
 * cursor offset back into a value.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using WorldWind;
using WorldWind.Renderable;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters;

namespace VisualEsse.UI {
    public abstract class ScrollBar : CompositeWidget {

        protected string pluginDir;
        private int step = 1;
        private int pageStep = 3;
        private int min;
        private int max;
        private int current;
        private bool isDragging = false;


        public ScrollBar (string pluginDirectory) {
            pluginDir = pluginDirectory;
            min = max = current = 0;
            }

        public int Minimum {
            get { return min; }
            set {
                min = value;
                if (min > max) { max = min; }
                if (current < min) { current = min; }
                }
            }

        public int Maximum {
            get { return max; }
            set {
                max = value;
                if (max < min) { min = max; }
                if (current > max) { current = max; }
                }
            }

        public int Value {
            get { return current; }
            set {
                int oldValue = current;
                current = value;
                if (current < min) { current = min; }
                else if (current > max) { current = max; }
                if(current != oldValue && ValueChanged != null)
                    {
                    ValueChanged(this, new EventArgs());
                    }
                }
            }


        /// <summary>
        /// Centres the slider on the value's slot, with the ends pinned to the bar's edges. For
        /// example, with barLength 100, range 0..9, current 4 and sliderLength 20, the unit is 10
        /// and the middle is 45, so this returns 35.
        /// </summary>
        protected int CalculateSliderPosition (int barLength, int sliderLength) {
            if (current == min) { return 0; }
            if (current == max) { return barLength - sliderLength; }
            
            int total = max - min + 1;
            double unit = ((double)barLength) / ((double)total);
            double middle = ((current - min) + 0.5) * unit;
            return (int)(middle - 0.5 * sliderLength);
            }

        /// <summary>
        /// StepDown raises the value and StepUp lowers it, and both are clamped by Value.
        /// </summary>
        protected void StepDown () { Value += step; }
        protected void StepUp () { Value -= step; }
        protected void PageUp () { Value -= pageStep; }
        protected void PageDown () { Value += pageStep; }
        protected void StartDragging () { isDragging = true; }

        /// <summary>
        /// With barLength 100 and range 0..9, a cursor at 57 gives floor(5.7) = 5. Capping the
        /// cursor at barLength - 1 keeps the result at or below max.
        /// </summary>
        protected void DragSlider (int barLength, int relativeCursorPosition) {
            if (relativeCursorPosition < 0) { relativeCursorPosition = 0; }
            else if (relativeCursorPosition >= barLength) { relativeCursorPosition = barLength - 1; }

            int total = max - min + 1;
            double unit = ((double)barLength) / ((double)total);
            int position = Minimum + (int)Math.Floor(relativeCursorPosition / unit);            
            if (current != position) { Value = position; }
            }

        protected void StopDragging () { isDragging = false; }
        protected bool IsSliderDragging { get { return isDragging; } }


        public override bool OnMouseLeave (EventArgs e) { StopDragging(); return true; }

        /// <summary>
        /// The value moves one step per wheel notch (120), back for a turn away from the user, and
        /// the Value setter clamps it.
        /// </summary>
        public override bool OnMouseWheel (MouseEventArgs e) {
            if (e.Delta != 0) { Value -= e.Delta / 120 * step; }
            return true;
            }

        public event EventHandler ValueChanged;
        }
    }
