/*
 * Defines map pins that are projected to screen space and labelled with text. A pin is bound once
 * to a PushPinLayer. Project caches the screen position returned by the subclass's
 * GetProjectedPosition, and mouse hit tests and text drawing read that cached value. PushPinLatLon
 * projects a latitude/longitude point lifted by terrain elevation. Text visibility follows the
 * display mode and the mouse-over flag set by OnMouseEnter and OnMouseLeave.
 */
using System;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;
using WorldWind;
using System.Drawing;
using VisualEsse.DataEngine.Types;

namespace VisualEsse
{
        public abstract class PushPin : AsyncUpdatableBase
        {
            public enum TextDisplayMode
            {
                /// <summary>
                /// Text is hidden.
                /// </summary>
                Hidden,
                /// <summary>
                /// Text is always visible.
                /// </summary>
                AlwaysVisible,
                /// <summary>
                /// Text is visible only when mouse cursor is positioned over the pin.
                /// </summary>
                VisibleUnderMouse
            }

            /// <summary>
            /// Starts far outside any normal screen area until Project is first called.
            /// </summary>
            private Vector3 projPos = new Vector3(-10000.0f, -10000.0f, -1000.0f);
            private PushPinLayer pushPinLayer;

            private bool mouseOver;
            private TextDisplayMode textMode = TextDisplayMode.VisibleUnderMouse;

            /// <summary>
            /// The text to display.
            /// </summary>
            protected string text;

            private object tag;

            /// <summary>
            /// Some user data can be kept here
            /// </summary>
            public object Tag
            {
                get { return tag; }
                set { tag = value; }
            }

            public PushPinLayer PushPinLayer
            {
                get { return pushPinLayer; }
            }

            /// <summary>
            /// A pin can be attached only once, and a second call throws even for the same layer.
            /// Passing null leaves it unattached, so a later call still succeeds.
            /// </summary>
            public virtual void Initialize(PushPinLayer pushPinLayer)
            {
                if (this.pushPinLayer != null)
                {
                    throw new InvalidOperationException("Push pin is already initialized");
                }
                this.pushPinLayer = pushPinLayer;
            }

            protected abstract Vector3 GetProjectedPosition(DrawArgs drawArgs);

            public Vector3 ProjectedPosition
            {
                get
                {
                    return projPos;
                }
            }

            public Vector2 ProjectedPosition2D
            {
                get
                {
                    return new Vector2(projPos.X, projPos.Y);
                }
            }

            /// <summary>
            /// IsMouseInRect and RenderText both read the position cached here, so they use the
            /// last projected frame until this runs again.
            /// </summary>
            public void Project(DrawArgs drawArgs)
            {
                projPos = GetProjectedPosition(drawArgs);
            }

            /// <summary>
            /// Half-extent test centred on the pin. With a 16x16 sprite, integer division gives 8,
            /// so the cursor must be less than 8 pixels away on each axis.
            /// </summary>
            public bool IsMouseInRect(DrawArgs drawArgs, Size spriteSize)
            {
                return (Math.Abs(DrawArgs.LastMousePosition.X - projPos.X) < spriteSize.Width / 2)
                    && (Math.Abs(DrawArgs.LastMousePosition.Y - projPos.Y) < spriteSize.Height / 2);
            }

            /// <summary>
            /// Draws the text in black at one pixel right and one pixel right-and-down, then in
            /// yellow on top, giving a dark edge. The yellow text starts 10 pixels right of the
            /// sprite's right edge. It reads PushPinLayer, so Initialize must come first.
            /// </summary>
            public virtual void RenderText(DrawArgs drawArgs)
            {
                Size spriteSize = this.PushPinLayer.SpriteSize;

                int color = Color.Black.ToArgb();

                drawArgs.toolbarFont.DrawText
                    (null, text, (int)projPos.X + spriteSize.Width / 2 + 11, (int)projPos.Y, color);
                drawArgs.toolbarFont.DrawText
                    (null, text, (int)projPos.X + spriteSize.Width / 2 + 11, (int)projPos.Y + 1, color);

                color = Color.Yellow.ToArgb();

                drawArgs.toolbarFont.DrawText
                    (null, text, (int)projPos.X + spriteSize.Width / 2 + 10, (int)projPos.Y, color);

            }

            public virtual void OnMouseEnter()
            {
                mouseOver = true;
            }

            public virtual void OnMouseLeave()
            {
                mouseOver = false;
            }

            public bool IsMouseOver
            {
                get { return mouseOver; }
            }

            public TextDisplayMode TextMode
            {
                get
                {
                    return textMode;
                }
                set
                {
                    textMode = value;
                }
            }

            public bool IsTextVisible
            {
                get
                {
                    return textMode == TextDisplayMode.AlwaysVisible
                        || (textMode == TextDisplayMode.VisibleUnderMouse && mouseOver);
                }
            }
        }

    public class PushPinLatLon : PushPin
    {

        protected GeoPoint location;

        /// <summary>
        /// Coordinates are narrowed to float for GeoPoint.
        /// </summary>
        public PushPinLatLon(double lat, double lon)
        {
            this.location = new GeoPoint((float)lat, (float)lon);
        }

        protected override Vector3 GetProjectedPosition(WorldWind.DrawArgs drawArgs)
        {
            Vector3 position = GetWorldPosition(drawArgs);

            // Project is given the position relative to the camera's reference centre, not the
            // absolute world position.
            Vector3 relative = new Vector3((float)(position.X - drawArgs.WorldCamera.ReferenceCenter.X),
                (float)(position.Y - drawArgs.WorldCamera.ReferenceCenter.Y),
                (float)(position.Z - drawArgs.WorldCamera.ReferenceCenter.Z));

            Vector3 proj = drawArgs.WorldCamera.Project(relative);

            return proj;
        }


        public Vector3 GetWorldPosition(WorldWind.DrawArgs drawArgs)
        {
            float lat = location.Latitude;
            float lon = location.Longitude;

            World world = drawArgs.CurrentWorld;

            float elev = (float)world.TerrainAccessor.GetElevationAt(lat, lon, 241);

            // The radius is the equatorial radius plus elevation times vertical exaggeration; for
            // example, 100 of elevation with exaggeration 3 adds 300.
            return MathEngine.SphericalToCartesian(lat, lon, world.EquatorialRadius + elev * World.Settings.VerticalExaggeration);
        }

    }
}
